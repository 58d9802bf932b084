/*
 * Reads the devices JSON array into a sequence of Device objects, alongside the base response
 * fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class ValidateDevicesResponse : DeveloperCenterJsonResponse
    {
        [JsonProperty("devices")]
        public IEnumerable<Device> Devices { get; set; }
    }
}
