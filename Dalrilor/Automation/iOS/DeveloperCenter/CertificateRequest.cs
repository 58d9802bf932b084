using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// A certificate request of a team and the certificate issued for it.
    /// </summary>
    internal class CertificateRequest
    {
        /// <summary>
        /// Gets or sets the ID of the issued certificate.
        /// </summary>
        [JsonProperty("certificateId")]
        public string CertificateId { get; set; }

        /// <summary>
        /// Gets or sets the certificate type, one of the <see cref="CertificateType"/> values.
        /// </summary>
        [JsonProperty("certificateTypeDisplayId")]
        public string CertificateTypeDisplayId { get; set; }

        /// <summary>
        /// Gets or sets the team member ID of the certificate's owner.
        /// </summary>
        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the certificate, in hexadecimal.
        /// </summary>
        [JsonProperty("serialNum")]
        public string SerialNum { get; set; }

        /// <summary>
        /// Gets or sets the issued certificate.
        /// </summary>
        [JsonProperty("certificate")]
        public Certificate Certificate { get; set; }
    }
}
