using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Response listing a team's certificate requests.
    /// </summary>
    internal class CertificateRequestList : DeveloperCenterJsonResponse
    {
        [JsonProperty("certRequests")]
        public IEnumerable<CertificateRequest> CertificateRequests { get; set; }
    }
}
