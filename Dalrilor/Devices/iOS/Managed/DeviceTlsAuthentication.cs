using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Tls;
using System;
using System.Linq;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Provides SSL authentication to connect with an iOS device.
    /// </summary>
    internal class DeviceTlsAuthentication : TlsAuthentication
    {
        /// <summary>
        /// The <see cref="TlsContext"/> for the current connection.
        /// </summary>
        private readonly TlsContext context;

        /// <summary>
        /// The certificate to use for authentication.
        /// </summary>
        private readonly Certificate certificate;

        /// <summary>
        /// The private certificate key.
        /// </summary>
        private readonly AsymmetricKeyParameter privateKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceTlsAuthentication"/> class.
        /// </summary>
        /// <param name="certificate">
        /// The certificate to use for authentication.
        /// </param>
        /// <param name="privateKey">
        /// The private certificate key.
        /// </param>
        /// <param name="context">
        /// The <see cref="TlsContext"/> for the current connection.
        /// </param>
        public DeviceTlsAuthentication(Certificate certificate, AsymmetricKeyParameter privateKey, TlsContext context)
        {
            this.certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
            this.privateKey = privateKey ?? throw new ArgumentNullException(nameof(privateKey));
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Gets the <see cref="TlsCredentials"/> for the specified certificate request.
        /// </summary>
        /// <param name="certificateRequest">
        /// The certificate request to create the credentials for.
        /// </param>
        /// <returns>
        /// The initialized <see cref="TlsCredentials"/> returned by a <see cref="TlsClient"/>.
        /// </returns>
        public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
        {
            var cert = this.certificate.GetCertificateAt(0);

            if (!PkcsObjectIdentifiers.Sha1WithRsaEncryption.Equals(cert.SignatureAlgorithm.Algorithm))
            {
                throw new NotSupportedException();
            }

            var signatureAlgorithm = certificateRequest.SupportedSignatureAlgorithms.OfType<SignatureAndHashAlgorithm>().Single(s => s.Hash == HashAlgorithm.sha1 && s.Signature == SignatureAlgorithm.rsa);
            return new DefaultTlsSignerCredentials(this.context, this.certificate, this.privateKey, signatureAlgorithm);
        }

        /// <summary>
        /// Provides the current <see cref="TlsAuthentication"/> with the server certificate to be validated.
        /// </summary>
        /// <param name="serverCertificate">
        /// The server certificate to be validated.
        /// </param>
        public void NotifyServerCertificate(Certificate serverCertificate)
        {
            // Do nothing on the client side.
        }
    }
}
