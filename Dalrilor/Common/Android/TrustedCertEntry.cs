using System;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// An entry in a .store or .jks file which describes a trust certificates.
    /// </summary>
    public class TrustedCertEntry
    {
        /// <summary>
        /// Gets or sets the name of the entry.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets the timestamp at which the entry was created.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets the certificate which is stored in this entry.
        /// </summary>
        /// <value>
        /// The certificate.
        /// </value>
        public X509Certificate Certificate { get; set; }
    }
}
