/*
 * Carries the provisioning profiles of a Developer Center JSON response, read from the
 * provisioningProfiles key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class ProfileList : DeveloperCenterJsonResponse
    {
        [JsonProperty("provisioningProfiles")]
        public IEnumerable<Profile> Profiles
        {
            get;
            set;
        }
    }
}
