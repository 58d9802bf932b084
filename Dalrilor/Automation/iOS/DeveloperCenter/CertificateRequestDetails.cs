using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// A PKCS #10 certificate request and the private key it was made with. Only the request goes
    /// to the portal; the key stays here, to be stored with the certificate the portal issues.
    /// </summary>
    internal class CertificateRequestDetails
    {
        private CertificateRequestDetails(Pkcs10CertificationRequest request, AsymmetricKeyParameter privateKey)
        {
            this.Request = request;
            this.PrivateKey = privateKey;
        }

        /// <summary>
        /// Gets the certificate request.
        /// </summary>
        public Pkcs10CertificationRequest Request { get; private set; }

        /// <summary>
        /// Gets the private key of the request.
        /// </summary>
        public AsymmetricKeyParameter PrivateKey { get; private set; }

        /// <summary>
        /// Makes a new 2048-bit RSA key and a request, signed with SHA-256, for the subject
        /// <c>E=<paramref name="email"/>, CN=<paramref name="commonName"/>, C=<paramref name="country"/></c>.
        /// </summary>
        /// <param name="email">
        /// The e-mail address of the subject.
        /// </param>
        /// <param name="commonName">
        /// The common name of the subject.
        /// </param>
        /// <param name="country">
        /// The two-letter country code of the subject.
        /// </param>
        /// <returns>
        /// The request and its private key.
        /// </returns>
        public static CertificateRequestDetails Create(string email, string commonName, string country)
        {
            if (email == null)
            {
                throw new ArgumentNullException(nameof(email));
            }

            if (commonName == null)
            {
                throw new ArgumentNullException(nameof(commonName));
            }

            if (country == null)
            {
                throw new ArgumentNullException(nameof(country));
            }

            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keyPair = generator.GenerateKeyPair();

            var subject = new X509Name(
                new[] { X509Name.EmailAddress, X509Name.CN, X509Name.C },
                new[] { email, commonName, country });

            // PKCS #10 requires the attributes field, even when it is an empty set.
            var request = new Pkcs10CertificationRequest(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private), subject, keyPair.Public, new DerSet());
            return new CertificateRequestDetails(request, keyPair.Private);
        }
    }
}
