using CertificateManager;
using CertificateManager.Models;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections.Generic;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities
{
    using log4net;
    using System;

    internal static class Encryption
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Encryption));

        /// <summary>
        /// Encrypts a string with the Windows Data Protection API class "ProtectedData".
        /// </summary>
        /// <param name="text">The source string to be encrypted.</param>
        /// <returns>The encrypted string in Base64-encoding.</returns>
        public static string Encrypt(string text, DataProtectionScope scope)
        {
            // Null passes through as null, matching Decrypt's result for unreadable input.
            if (text == null)
            {
                return null;
            }

            // No additional entropy is used, so any process running in the same scope can
            // unprotect the data.
            byte[] encryptedData = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, scope);

            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Decrypts an encrypted string with the Windows Data Protection API.
        /// </summary>
        /// <param name="text">The encrypted string in Base64-Encoding.</param>
        /// <returns>The decrypted string or null if decryption is not possible.</returns>
        public static string Decrypt(string text, DataProtectionScope scope)
        {
            // Invalid Base64, data from another user or machine, or corrupted data all give null
            // plus a warning, never an exception.
            if (text != null)
            {
                try
                {
                    byte[] encrypteBytes = Convert.FromBase64String(text);
                    byte[] decryptedData = ProtectedData.Unprotect(encrypteBytes, null, scope);

                    return Encoding.UTF8.GetString(decryptedData);
                }
                catch (Exception ex)
                {
                    logger.Warn("Could not decrypt string.", ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Creates an RSA key based X509 ceritifcate, suitable for the Authenticode-signature.
        /// </summary>
        /// <param name="keySize">The key size in bits for the public key within the generated certificate.</param>
        public static X509Certificate2 CreateRsaCertificate(CreateCertificates createCertificates, int keySize)
        {
            // CA flag with path length 2 lets this certificate issue certificates up to two levels
            // deep.
            var certificateAuthority = new BasicConstraints()
            {
                CertificateAuthority = true,
                HasPathLengthConstraint = true,
                PathLengthConstraint = 2,
                Critical = false
            };

            var subjectAlternativeName = new SubjectAlternativeName
            {
                DnsName = new List<string>
                {
                    "SigningCertificateTest",
                }
            };

            // Key usages include certificate and CRL signing alongside digital signature, as
            // required for a CA that also signs code.
            X509KeyUsageFlags x509KeyUsageFlags = X509KeyUsageFlags.CrlSign
                                                  | X509KeyUsageFlags.KeyCertSign
                                                  | X509KeyUsageFlags.KeyAgreement
                                                  | X509KeyUsageFlags.DataEncipherment
                                                  | X509KeyUsageFlags.KeyEncipherment
                                                  | X509KeyUsageFlags.NonRepudiation
                                                  | X509KeyUsageFlags.DigitalSignature;

            var oidCollection = new OidCollection
            {
                OidLookup.CodeSigning,
                OidLookup.SecureEmail,
                OidLookup.TimeStamping,
            };

            // Validity starts now with no clock-skew margin, so machines whose clock runs behind
            // may see the certificate as not yet valid.
            return createCertificates.NewRsaSelfSignedCertificate(
                new DistinguishedName
                {
                    CommonName = "MISADEXSigningCertificate"
                },
                certificateAuthority,
                new ValidityPeriod
                {
                    ValidFrom = DateTimeOffset.UtcNow,
                    ValidTo = DateTimeOffset.UtcNow.AddYears(99)
                },
                subjectAlternativeName,
                oidCollection,
                x509KeyUsageFlags,
                new RsaConfiguration
                {
                    KeySize = keySize,
                    RSASignaturePadding = RSASignaturePadding.Pkcs1,
                    HashAlgorithmName = HashAlgorithmName.SHA256
                });
        }
    }
}
