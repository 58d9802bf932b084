using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Holds the provisioning profile returned under "provisioningProfile", when a profile is
    /// created or fetched.
    /// </summary>
    internal class AddProvisioningProfileResponse : DeveloperCenterJsonResponse
    {
        [JsonProperty("provisioningProfile")]
        public Profile ProvisioningProfile { get; set; }
    }
}
