/*
 * Builds a configuration XML from MisadexReportData. Create appends characteristic entries for
 * language, licenses, OS and hardware to the shared Cstics list. It then swaps values that have a
 * material number in the CSV mapping, and serializes a CONFIGURATION root holding the final list.
 * Because entries are appended to the data object, each Create call adds another full set. Values
 * are cut to 30 characters, and all failures are logged and reported as false.
 */
using System.Globalization;
using System.Xml.Serialization;
using Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;

namespace Zenlelio.Micro.SuiteInstaller.Core.Service.ProductReport;

internal class MisadexXmlReport
{
    private static readonly ILog logger = LoggerFactory.GetLogger();
    private const string MatToDescriptionMappingFile = "MatToDescriptionMapping.csv";
    private const string DefaultCharc = "M_MI_WST_AFS_IBASE2";
    /// <summary>
    /// Upper bound for a characteristic value; longer text is truncated to this many characters.
    /// </summary>
    private const int CsticValueMaxLength = 30;

    private readonly CultureInfo formatProvider;
    private readonly MatToDescriptionMapping matToDescriptionMapping;
    private readonly MisadexReportData misadexReportData;

    public MisadexXmlReport(
        MisadexReportData misadexReportData,
        CultureInfo formatProvider)
    {
        this.misadexReportData = misadexReportData;
        this.formatProvider = formatProvider;
        // The mapping CSV is loaded once per instance from the runtime directory and used by every
        // value lookup.
        this.matToDescriptionMapping = new MatToDescriptionMapping(MappingHelper.GetFullPathInRuntimeDir(MatToDescriptionMappingFile));
    }

    public bool Create(
        string reportName)
    {
        try
        {
            this.AddCstic("M_MI_LAND_AUTO", "Y", "Language/country selection", "Automatic selection");
            // Each active and valid license becomes one entry of the form name_version.
            this.AddCstics("M_MI_SWR_AFS_IBASE2", this.GetLicenseEntries(this.misadexReportData.LicenseEntries));
            this.AddCstic("M_MI_SWR_AFS_IBASE2", this.misadexReportData.TruncatedOperatingSystemInfo);
            this.AddCstic(DefaultCharc, this.misadexReportData.HardwareInfo.Model);
            this.AddCstics(DefaultCharc, this.misadexReportData.HardwareInfo.DisplayAdapterNames);
            this.AddCstics(DefaultCharc, this.misadexReportData.HardwareInfo.DiskModels);
            // F0 rounds to whole gigabytes in formatProvider's culture; for example, 15.6 becomes
            // "16".
            var ram = string.Format(this.formatProvider, "{0:F0}", this.misadexReportData.HardwareInfo.MemoryCapacitySumInGb);
            this.AddCstic("M_MI_SWR_UPG_PC_RAM2", ram);
            this.AddCstic("M_MI_WST_UPG_PC_RAM_STPL", this.misadexReportData.HardwareInfo.MemoryCount.ToString());
            foreach (var memory in this.misadexReportData.HardwareInfo.MemoryInfos)
            {
                // One entry per module, with part number and speed joined by a space before
                // truncation.
                this.AddCstic(DefaultCharc, $"{memory.PartNumber} {memory.Speed}");
            }

            this.AddCstics(DefaultCharc, this.misadexReportData.HardwareInfo.NetworkAdapterNames);
            this.AddCstic(DefaultCharc, this.misadexReportData.HardwareInfo.Cpu);

            // Must run after all entries are added and before GetXmlRoot, because the root copies
            // the list into an array.
            this.UpdateCsticsWithMaterialNumber();

            var cfg = this.GetXmlRoot();

            using (var file = new FileStream(reportName, FileMode.Create))
            using (var writer = new StreamWriter(file))
            {
                var xs = new XmlSerializer(typeof(CONFIGURATION));
                xs.Serialize(writer, cfg);
                return true;
            }
        }
        catch (Exception ex)
        {
            logger.Error("Creation of xml file failed", ex);
            return false;
        }
    }

    /// <summary>
    /// Null or empty input becomes an empty string; a 40-character value keeps its first 30
    /// characters.
    /// </summary>
    private static string NormalizeCsticValue(
        string value)
    {
        if (!String.IsNullOrEmpty(value))
        {
            return value.Length > CsticValueMaxLength ? value[..CsticValueMaxLength] : value;
        }

        return string.Empty;
    }

    private IList<string> GetLicenseEntries(
        IList<Feature> features)
    {
        var list = new List<string>();
        foreach (var feature in features)
        {
            if (feature.IsActive && feature.IsValid)
            {
                var name = FeatureNameMapper.GetFeatureName(feature.Name);
                // With the invariant format, name "X" and version 2 produce "X_2.0".
                var licString = string.Format(this.formatProvider, "{0}_{1:F1}", name, feature.Version);
                list.Add(licString);
            }
        }

        return list;
    }

    private void UpdateCsticsWithMaterialNumber()
    {
        // ToList takes a snapshot so the list can be changed inside the loop. Only entries whose
        // value maps to something different are replaced. Replacements go to the end of the list,
        // so their order changes.
        foreach (var cstic in this.misadexReportData.Cstics.Where(c => c.VALUE != this.GetMaterialNumberOrNormalizedDescription(c.VALUE)).ToList())
        {
            var newCstic = new CONFIGURATIONINSTCSTIC()
            {
                AUTHOR = cstic.AUTHOR,
                CHARC = cstic.CHARC,
                VALUE = this.GetMaterialNumberOrNormalizedDescription(cstic.VALUE),
                CHARC_TXT = cstic.CHARC_TXT,
                VALUE_TXT = cstic.VALUE_TXT,
            };
            this.misadexReportData.Cstics.Remove(cstic);
            this.misadexReportData.Cstics.Add(newCstic);
        }
    }

    private void AddCstics(
        string charc,
        IList<string> values,
        string charcTxt = "",
        string valueTxt = "")
    {
        foreach (var value in values)
        {
            this.misadexReportData.Cstics.Add(this.GetCstic(charc, value, charcTxt, valueTxt));
        }
    }

    private void AddCstic(
        string charc,
        string value,
        string charcTxt = "",
        string valueTxt = "")
    {
        this.misadexReportData.Cstics.Add(this.GetCstic(charc, value, charcTxt, valueTxt));
    }

    private CONFIGURATIONINSTCSTIC GetCstic(
        string charc,
        string value,
        string charcTxt = "",
        string valueTxt = "")
    {
        // Every entry built here gets author value 8.
        const byte user = 8;
        return new CONFIGURATIONINSTCSTIC()
        {
            AUTHOR = user,
            CHARC = charc,
            VALUE = NormalizeCsticValue(value),
            CHARC_TXT = charcTxt,
            VALUE_TXT = valueTxt,
        };
    }

    private string GetMaterialNumberOrNormalizedDescription(
        string description)
    {
        // If the wildcard lookup returns nothing, the description is logged and kept, truncated to
        // the maximum length.
        var materialNumber = this.matToDescriptionMapping.GetMaterialNumberWildcard(description);
        if (string.IsNullOrEmpty(materialNumber))
        {
            logger.Info($"no material number found for '{description}' in {MatToDescriptionMappingFile}.");
            return NormalizeCsticValue(description);
        }

        return NormalizeCsticValue(materialNumber);
    }

    /// <summary>
    /// The header fields are fixed; only CSTICS carries data, copied from the list at call time.
    /// </summary>
    private CONFIGURATION GetXmlRoot()
    {
        return new CONFIGURATION()
        {
            CFGINFO = string.Empty,
            CLIENT = string.Empty,
            COMPLETE = "T",
            CONSISTENT = "T",
            KBBUILD = 2,
            KBNAME = "490138-9880-010",
            KBPROFILE = "STANDARD",
            KBVERSION = "22-07-22_V02_M1JDOE",
            LANGUAGE = "E",
            LANGUAGE_ISO = "EN",
            NAME = string.Empty,
            ROOT_NR = 1,
            SCEVERSION = string.Empty,
            INST = new CONFIGURATIONINST()
            {
                AUTHOR = 5,
                CLASS_TYPE = 300,
                COMPLETE = "T",
                CONSISTENT = "T",
                NR = 1,
                OBJ_KEY = "000004901389880010",
                OBJ_TXT = "Software Upgrade KMAT",
                OBJ_TYPE = "MARA",
                QTY = 1m,
                UNIT = "ST",
                CSTICS = this.misadexReportData.Cstics.ToArray()
            },
        };
    }
}
