// Stand-in for CreateCertificates of the CertificateManager package (not served here): makes a
// self-signed RSA certificate through System.Security.Cryptography.X509Certificates.CertificateRequest.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CertificateManager.Models;

namespace CertificateManager;

public class CreateCertificates
{
    /// <summary>
    /// Returns a certificate holding its private key, signed with that same key.
    /// </summary>
    public X509Certificate2 NewRsaSelfSignedCertificate(
        DistinguishedName distinguishedName,
        BasicConstraints basicConstraints,
        ValidityPeriod validityPeriod,
        SubjectAlternativeName subjectAlternativeName,
        OidCollection enhancedKeyUsages,
        X509KeyUsageFlags x509KeyUsageFlags,
        RsaConfiguration rsaConfiguration)
    {
        using var rsa = RSA.Create(rsaConfiguration.KeySize);
        var subject = new X500DistinguishedNameBuilder();
        // Only CommonName goes into the subject in this stub; CertificateManager also writes the
        // other DistinguishedName fields that are set.
        subject.AddCommonName(distinguishedName.CommonName);
        var request = new CertificateRequest(subject.Build(), rsa, rsaConfiguration.HashAlgorithmName, rsaConfiguration.RSASignaturePadding);

        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(
            basicConstraints.CertificateAuthority,
            basicConstraints.HasPathLengthConstraint,
            basicConstraints.PathLengthConstraint,
            basicConstraints.Critical));

        if (subjectAlternativeName?.DnsName?.Count > 0)
        {
            var names = new SubjectAlternativeNameBuilder();
            foreach (var dnsName in subjectAlternativeName.DnsName)
            {
                names.AddDnsName(dnsName);
            }

            request.CertificateExtensions.Add(names.Build());
        }

        if (enhancedKeyUsages?.Count > 0)
        {
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(enhancedKeyUsages, false));
        }

        request.CertificateExtensions.Add(new X509KeyUsageExtension(x509KeyUsageFlags, false));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

        return request.CreateSelfSigned(validityPeriod.ValidFrom, validityPeriod.ValidTo);
    }
}
