namespace Dalrilor.WebDriver.Interpreters.Models
{
    using Newtonsoft.Json;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Describes an execute operation request.
    /// </summary>
    public class OperationRequest
    {
        /// <summary>
        /// Gets or sets the operation to execute.
        /// </summary>
        [JsonProperty("operation")]
        public string Operation { get; set; }

        /// <summary>
        /// Gets or sets the arguments to the operation.
        /// </summary>
        [JsonProperty("args")]
        public Collection<object> Arguments { get; set; }
    }
}
