/*
 * Wraps the Aladdin HASP API behind IHaspApi. GetInfo forwards directly to Hasp.GetInfo.
 * ReadMaintenanceDate logs in to the key with the given id using feature 0, reads the first eight
 * bytes of the read-only memory file as ASCII text, and logs out again.
 */
using System;
using System.Text;
using Aladdin.HASP;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.Infrastructure.Licensing
{
    public sealed class HaspApi : IHaspApi
    {
        public HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
        {
            return Hasp.GetInfo(scope, format, vendorCode, ref info);
        }

        public string ReadMaintenanceDate(string vendorCode, string haspId)
        {
            if (string.IsNullOrWhiteSpace(vendorCode))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(vendorCode));
            }

            if (string.IsNullOrWhiteSpace(haspId))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(haspId));
            }

            var hasp = new Hasp(new HaspFeature(0));
            // Limits the login to the single key whose id is given, instead of any attached key.
            var loginScope = "<haspscope><hasp id=\"" + haspId + "\"/></haspscope>";
            hasp.Login(vendorCode, loginScope);

            var maintenanceFile = new HaspFile(HaspFileId.ReadOnly, hasp);
            var maintenanceBytes = new byte[8];
            // Reads exactly eight bytes from offset 0; ASCII decoding turns each byte into one
            // character, giving an eight-character string.
            maintenanceFile.Read(maintenanceBytes, 0, 8);
            var maintenanceDate = Encoding.ASCII.GetString(maintenanceBytes);
            // Logout runs only if every earlier step completed; an exception during the read
            // leaves this call unreached.
            hasp.Logout();

            return maintenanceDate;
        }
    }
}
