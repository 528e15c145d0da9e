using System;
using System.Linq;
using System.Xml.Linq;
using Aladdin.HASP;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    /// <summary>
    /// Reads the attached dongles through the HASP info query: their ids, their features and the
    /// maintenance date each keeps in its read-only memory. A query that does not answer StatusOk
    /// (no dongle attached) gives no ids and no features.
    /// </summary>
    public sealed class HaspKeyReader : IHaspKeyReader
    {
        private const string AllKeysScope = "<haspscope/>";

        private const string KeyIdsFormat =
            "<haspformat root=\"hasp_info\"><hasp><attribute name=\"id\"/></hasp></haspformat>";

        private const string FeaturesFormat =
            "<haspformat root=\"hasp_info\"><feature>" +
            "<attribute name=\"id\"/><attribute name=\"name\"/><attribute name=\"disabled\"/>" +
            "<element name=\"license\"/><element name=\"seats\"/><element name=\"export\"/><element name=\"lm_hostname\"/>" +
            "</feature></haspformat>";

        private static readonly ILog logger = LoggerFactory.GetLogger();
        private readonly IHaspApi haspApi;

        /// <summary>
        /// The vendor code opens the vendor's dongles; the program has none to give, so the reader
        /// asks with an empty one.
        /// </summary>
        private const string VendorCode = "";

        public HaspKeyReader(IHaspApi haspApi)
        {
            this.haspApi = haspApi;
        }

        public string[] GetKeys()
        {
            var info = Query(AllKeysScope, KeyIdsFormat);
            if (info == null)
            {
                return Array.Empty<string>();
            }

            return info.Descendants("hasp")
                       .Select(hasp => (string)hasp.Attribute("id"))
                       .Where(id => !string.IsNullOrWhiteSpace(id))
                       .Distinct()
                       .ToArray();
        }

        public HaspFeatureInfo[] GetFeatures(string haspId)
        {
            var info = Query("<haspscope><hasp id=\"" + haspId + "\"/></haspscope>", FeaturesFormat);
            if (info == null)
            {
                return Array.Empty<HaspFeatureInfo>();
            }

            return info.Descendants("feature")
                       .Select(feature => new HaspFeatureInfo
                       {
                           FeatureId = Value(feature, "id"),
                           FeatureName = Value(feature, "name"),
                           IsDisabled = string.Equals(Value(feature, "disabled"), "true", StringComparison.OrdinalIgnoreCase),
                           LicenseType = Value(feature, "license_type"),
                           ExpirationDate = Value(feature, "exp_date"),
                           TimeStart = Value(feature, "time_start"),
                           TotalTime = Value(feature, "total_time"),
                           Seats = Value(feature, "seats"),
                           Export = Value(feature, "export"),
                           LicenseManagerHostname = Value(feature, "lm_hostname")
                       })
                       .ToArray();
        }

        /// <summary>
        /// Returns the eight characters yyyyMMdd as stored on the dongle.
        /// </summary>
        public string GetMaintenanceDate(string haspId)
        {
            return haspApi.ReadMaintenanceDate(VendorCode, haspId);
        }

        /// <summary>
        /// Null when the dongle answers anything but StatusOk.
        /// </summary>
        private XElement Query(string scope, string format)
        {
            var info = string.Empty;
            var status = haspApi.GetInfo(scope, format, VendorCode, ref info);
            if (status != HaspStatus.StatusOk)
            {
                logger.Info($"HASP info query answered {status}.");
                return null;
            }

            return XElement.Parse(info);
        }

        /// <summary>
        /// The attribute of that name, else the text of the first element of that name below;
        /// empty when neither is there.
        /// </summary>
        private static string Value(XElement element, string name)
        {
            return (string)element.Attribute(name)
                   ?? element.Descendants(name).FirstOrDefault()?.Value
                   ?? string.Empty;
        }
    }
}
