using Newtonsoft.Json;
using System;

namespace Dalrilor.Automation.Calabash
{
    internal class VersionResponse : FranklyResponse
    {
        /// <summary>
        /// Gets the version number of Frank installed on the device.
        /// </summary>
        [JsonProperty("version")]
        public Version Version { get; set; }

        /// <summary>
        /// Parses a JSON representation of <see cref="VersionResponse"/>.
        /// </summary>
        /// <param name="value">
        /// A JSON representation of <see cref="VersionResponse"/>.
        /// </param>
        /// <returns>
        /// A <see cref="FranklyResponse"/>.
        /// </returns>
        public static new FranklyResponse FromJson(string value)
        {
            // The converter is passed here so a suffixed version such as 0.12.3-prerelease1 is
            // trimmed before it is parsed.
            return JsonConvert.DeserializeObject<VersionResponse>(value, new VersionConverter());
        }
    }
}
