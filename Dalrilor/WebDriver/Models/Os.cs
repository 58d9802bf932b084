/*
 * Describes an operating system by processor architecture, name and version for JSON.
 */
namespace Dalrilor.WebDriver.Models
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class Os
    {
        /// <summary>
        /// Architecture is written as its enum name, such as Amd64, not a number.
        /// </summary>
        [JsonProperty("arch")]
        [JsonConverter(typeof(StringEnumConverter))]
        public System.Reflection.ProcessorArchitecture Arch { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
