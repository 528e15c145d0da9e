/*
 * Verifies the native enforcement library before it is used. It first calls into that library to
 * prove it loads, then gets the full path of the module the loader actually picked and reads the
 * signing certificate embedded in that file. The certificate's serial number, subject and issuer
 * must together equal one of five fixed triples. If none matches, or if any step fails, a
 * ZenlelioLicensingSignatureException is thrown. Check is the only public entry point and runs the
 * two steps in that order.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Zenlelio.Licensing.EnforcementNet.Exceptions;
using Zenlelio.Licensing.EnforcementNet.NativeLibrary;

namespace Zenlelio.Licensing.EnforcementNet
{
    internal static class DllSignatureCheck
    {
        /// <summary>
        /// Initial capacity of the path buffer, also passed to GetModuleFileName as its size in
        /// characters.
        /// </summary>
        private const int MAX_PATH = 260;

        public static void Check()
        {
            // Runs before the path lookup, so the library is already in the process when
            // LoadLibrary later asks for it by bare name.
            CheckDllCanBeLoaded();
            CheckLibrarySignature("Zenlelio.Licensing.Enforcement.dll");
        }
        private static void CheckLibrarySignature(string libraryFileName)
        {
            var dllPath = GetDllLoadPath(libraryFileName);
            CheckDllSignature(dllPath);
        }

        private static void CheckDllCanBeLoaded()
        {
            // A null or empty version string counts as the library not being usable.
            var versionString = LicenseEnforcementLibrary.GetSignatureVersion();
            if (string.IsNullOrEmpty(versionString))
            {
                throw new ZenlelioLicensingSignatureException("Unable to load native library", null);
            }
        }

        private static string GetDllLoadPath(string libraryFileName)
        {
            // LoadLibrary resolves the bare file name through the Windows search order and returns
            // a module handle, or zero on failure.
            IntPtr hModule = LoadLibrary(libraryFileName);
            if (hModule == IntPtr.Zero)
            {
                throw new ZenlelioLicensingSignatureException("Unable to get valid library handle", null);
            }
            StringBuilder sb = new StringBuilder(MAX_PATH);
            // GetModuleFileName returns the number of characters written, so zero means the path
            // could not be read.
            if (GetModuleFileName(hModule, sb, sb.Capacity) == 0)
            {
                throw new ZenlelioLicensingSignatureException("Unable to get module file name", null);
            }
            string fileName = sb.ToString();
            return fileName;
        }

        private static void CheckDllSignature(string dllPath)
        {
            X509Certificate2 cert;
            try
            {
                // For a signed file this constructor yields the signer's certificate. A file it
                // cannot read a certificate from raises CryptographicException, which is rethrown
                // below as a signature exception.
                cert = new X509Certificate2(dllPath);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                throw new ZenlelioLicensingSignatureException("No file signature for '" + dllPath + "' found.", null);
            }

            // Each flag needs all three fields to match one accepted certificate. The strings are
            // compared exactly and case-sensitively, so any difference in spacing or attribute
            // order in the subject or issuer makes that flag false.
            bool validCertificateKey = (cert.SerialNumber == "0F026C7742F145FBAE17F6EEBECD989D"
                && cert.Subject == "CN=Example CI" && cert.Issuer == "CN=Example CI");

            bool validCertificateKeys2024 = (cert.SerialNumber == "0FD7F5FF2CCF8874C55E4387F3E251C6"
                && cert.Subject == "CN=Example Vendor AG, O=Example Vendor AG, L=Sampletown, C=DE"
                && cert.Issuer == "CN=DigiCert Trusted G4 Code Signing RSA4096 SHA384 2021 CA1, O=\"DigiCert, Inc.\", C=US");

            bool validCertificateKeys2025 = (cert.SerialNumber == "0B090B9E9224417E665DEA0610A187B5"
                && cert.Subject == "CN=Example Vendor AG, O=Example Vendor AG, L=Sampletown, C=DE, SERIALNUMBER=HRB 000000, OID.2.5.4.15=Private Organization, OID.1.3.6.1.4.1.311.60.2.1.1=Sampleville, OID.1.3.6.1.4.1.311.60.2.1.2=Sample State, OID.1.3.6.1.4.1.311.60.2.1.3=DE"
                && cert.Issuer == "CN=DigiCert Trusted G4 Code Signing RSA4096 SHA384 2021 CA1, O=\"DigiCert, Inc.\", C=US");

            bool validCertificateKeys2025NewCert = (cert.SerialNumber == "02F26FA549A8A49E29CF48802F2C85BE"
                && cert.Subject == "CN=Example Vendor AG, O=Example Vendor AG, L=Sampletown, C=DE, SERIALNUMBER=HRB 000000, OID.2.5.4.15=Private Organization, OID.1.3.6.1.4.1.311.60.2.1.1=Sampleville, OID.1.3.6.1.4.1.311.60.2.1.2=Sample State, OID.1.3.6.1.4.1.311.60.2.1.3=DE"
                && cert.Issuer == "CN=DigiCert Trusted G4 Code Signing RSA4096 SHA384 2021 CA1, O=\"DigiCert, Inc.\", C=US");

            bool validCertificateKeys2025NewCertEU = (cert.SerialNumber == "0385DF651A272C4411D147D89AF244F7"
                && cert.Subject == "CN=Example Vendor AG, OU=Example Vendor AG, O=Example Vendor AG, L=Sampletown, C=DE"
                && cert.Issuer == "CN=DigiCert Trusted G4 Code Signing Europe RSA4096 SHA256 2023 CA1, O=\"DigiCert, Inc.\", C=US");

            // Any one matching triple is enough; the exception is thrown only when all five flags
            // are false.
            if (!validCertificateKey 
                && !validCertificateKeys2024
                && !validCertificateKeys2025
                && !validCertificateKeys2025NewCert
                && !validCertificateKeys2025NewCertEU)
                throw new ZenlelioLicensingSignatureException("No valid file signature for '" + dllPath + "' found.", null);
        }

        /// <summary>
        /// Declared without a CharSet, so the path string is marshalled with the default ANSI
        /// setting.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string path);

        /// <summary>
        /// Unicode marshalling fills the StringBuilder with the wide-character path.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern uint GetModuleFileName(IntPtr hModule, StringBuilder lpFilename, int nSize);
    }
}
