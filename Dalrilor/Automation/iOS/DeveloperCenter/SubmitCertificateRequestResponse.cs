/*
 * Holds the certificate request returned after a submission; its nested certificate ID is used to
 * download the issued certificate.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class SubmitCertificateRequestResponse : DeveloperCenterJsonResponse
    {
        [JsonProperty("certRequest")]
        public CertificateRequest CertificateRequest
        {
            get;
            set;
        }
    }
}
