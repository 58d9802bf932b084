using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes the value, passed to the driver.execute POST method.
    /// </summary>
    public class ExecuteRequest
    {
        /// <summary>
        /// Gets or sets the script to execute.
        /// </summary>
        [JsonProperty("script")]
        public string Script { get; set; }

        /// <summary>
        /// Gets or sets the arguments passed to the script.
        /// </summary>
        [JsonProperty("args")]
        public Collection<object> Arguments { get; set; }
    }
}
