/*
 * Maps the nested file-format object of a download file, holding an extension and a description
 * read from JSON.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class DownloadFileFormat
    {
        [JsonProperty("extension")]
        public string Extension
        {
            get;
            set;
        }

        [JsonProperty("description")]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the <see cref="Description"/>.
        /// </summary>
        /// <returns>
        /// the <see cref="Description"/>.
        /// </returns>
        public override string ToString()
        {
            // Returns null when the JSON had no description, since the property has no default.
            return this.Description;
        }
    }
}
