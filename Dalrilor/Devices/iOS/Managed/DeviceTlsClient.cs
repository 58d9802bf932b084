/*
 * Adapts BouncyCastle's default TLS client so that each handshake presents a fixed client
 * certificate chain and private key.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.X509;

namespace Dalrilor.Devices.iOS.Managed
{
    internal class DeviceTlsClient : DefaultTlsClient
    {
        private readonly Certificate certificate;

        private readonly AsymmetricKeyParameter privateKey;

        /// <summary>
        /// Wraps a single X.509 certificate as a one-entry chain.
        /// </summary>
        public DeviceTlsClient(X509Certificate certificate, AsymmetricKeyParameter privateKey)
            : this(new Certificate(new[] { certificate.CertificateStructure }), privateKey)
        {
        }

        public DeviceTlsClient(Certificate certificate, AsymmetricKeyParameter privateKey)
        {
            this.certificate = certificate;
            this.privateKey = privateKey;
        }

        /// <summary>
        /// A new object is built on each call so the authentication uses the context the base
        /// client holds for the current connection.
        /// </summary>
        public override TlsAuthentication GetAuthentication() => new DeviceTlsAuthentication(this.certificate, this.privateKey, this.mContext);
    }
}
