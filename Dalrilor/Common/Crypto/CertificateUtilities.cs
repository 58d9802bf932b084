/*
 * Converts a Bouncy Castle certificate to a .NET X509Certificate2 by round-tripping its DER
 * encoding; a null input returns null instead of throwing.
 */
namespace Dalrilor.Common.Crypto
{
    using Org.BouncyCastle.X509;
    using System.Security.Cryptography.X509Certificates;
    using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

    public static class CertificateUtilities
    {
        public static X509Certificate2 ToX509Certificate2(this X509Certificate certificate)
        {
            if (certificate == null)
            {
                return null;
            }

            return new X509Certificate2(certificate.GetEncoded());
        }
    }
}
