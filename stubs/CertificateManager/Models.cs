// Stand-in for the model classes of the CertificateManager package (not served here) that
// Encryption.CreateRsaCertificate fills in.
using System.Security.Cryptography;

namespace CertificateManager.Models;

/// <summary>Basic constraints extension: whether the certificate is a CA and how deep it may issue.</summary>
public class BasicConstraints
{
    public bool CertificateAuthority { get; set; }

    public bool HasPathLengthConstraint { get; set; }

    public int PathLengthConstraint { get; set; }

    public bool Critical { get; set; }
}

/// <summary>Subject alternative name extension; DNS names only.</summary>
public class SubjectAlternativeName
{
    public List<string> DnsName { get; set; }
}

/// <summary>Subject name of the certificate.</summary>
public class DistinguishedName
{
    public string CommonName { get; set; }
}

public class ValidityPeriod
{
    public DateTimeOffset ValidFrom { get; set; }

    public DateTimeOffset ValidTo { get; set; }
}

/// <summary>RSA key size, signature padding and hash of a new certificate.</summary>
public class RsaConfiguration
{
    public int KeySize { get; set; }

    public RSASignaturePadding RSASignaturePadding { get; set; }

    public HashAlgorithmName HashAlgorithmName { get; set; }
}
