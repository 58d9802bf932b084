/*
 * Holds the certificate requests returned by a revoke call, read from the certRequests key as a
 * sequence.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class RevokeCertificateResponse : DeveloperCenterJsonResponse
    {
        [JsonProperty("certRequests")]
        public IEnumerable<CertificateRequest> CertificateRequest
        {
            get;
            set;
        }
    }
}
