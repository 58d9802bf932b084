using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// A JSON-serializable view of a certificate: what is needed to list it, find it by thumbprint
    /// and hand out its public part. It holds no private key.
    /// </summary>
    public class CertificateSummary
    {
        /// <summary>
        /// Gets or sets the SHA-1 thumbprint of the certificate, as upper-case hex.
        /// </summary>
        [JsonProperty("thumbprint")]
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the common name of the subject, e.g. <c>Apple Development: Jane Doe (ABCDE12345)</c>.
        /// </summary>
        [JsonProperty("commonName")]
        public string CommonName { get; set; }

        /// <summary>
        /// Gets or sets the DER encoding of the certificate (without private key). Kept out of the JSON output.
        /// </summary>
        [JsonIgnore]
        public byte[] RawData { get; set; }

        /// <summary>
        /// Creates the summary of a certificate.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <returns>The summary.</returns>
        public static CertificateSummary FromX509Certificate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            return new CertificateSummary()
            {
                Thumbprint = certificate.Thumbprint,
                CommonName = certificate.GetNameInfo(X509NameType.SimpleName, false),
                RawData = certificate.RawData
            };
        }

        /// <summary>
        /// Generates a file name for the certificate from its common name, without extension.
        /// </summary>
        /// <param name="includeThumbprint">
        /// <c>true</c> to append the thumbprint, which makes the name unique; <c>false</c> otherwise.
        /// </param>
        /// <returns>A file name.</returns>
        public string GenerateFileName(bool includeThumbprint)
        {
            var name = string.IsNullOrEmpty(this.CommonName) ? "certificate" : this.CommonName;

            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            if (includeThumbprint)
            {
                name += "-" + this.Thumbprint;
            }

            return name;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.CommonName;
        }
    }
}
