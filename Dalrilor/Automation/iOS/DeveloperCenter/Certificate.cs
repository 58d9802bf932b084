using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// A certificate the portal issued.
    /// </summary>
    internal class Certificate
    {
        /// <summary>
        /// Gets or sets the ID by which the certificate is downloaded and put into profiles.
        /// </summary>
        [JsonProperty("certificateId")]
        public string CertificateId { get; set; }
    }
}
