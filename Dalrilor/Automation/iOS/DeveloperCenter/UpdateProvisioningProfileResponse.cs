/*
 * Reads the provisioningProfile JSON object into a Profile, alongside whatever
 * DeveloperCenterJsonResponse carries.
 */
namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    using Newtonsoft.Json;

    internal class UpdateProvisioningProfileResponse : DeveloperCenterJsonResponse
    {
        [JsonProperty("provisioningProfile")]
        public Profile ProvisioningProfile { get; set; }
    }
}
