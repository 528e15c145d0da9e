// Stand-in for OidLookup of the CertificateManager package (not served here): the enhanced key
// usage OIDs Encryption.CreateRsaCertificate names.
using System.Security.Cryptography;

namespace CertificateManager;

public static class OidLookup
{
    public static Oid CodeSigning => new("1.3.6.1.5.5.7.3.3", "Code Signing");

    public static Oid SecureEmail => new("1.3.6.1.5.5.7.3.4", "Secure Email");

    public static Oid TimeStamping => new("1.3.6.1.5.5.7.3.8", "Time Stamping");
}
