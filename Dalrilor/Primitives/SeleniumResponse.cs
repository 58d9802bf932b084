namespace Dalrilor.Primitives
{
    using Newtonsoft.Json;

    /// <summary>
    /// A response of a JSON wire protocol server (such as an on-device automation agent): the
    /// session, the status of the command and its value.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the value.
    /// </typeparam>
    public class SeleniumResponse<T>
    {
        /// <summary>
        /// Gets or sets the ID of the session on the server.
        /// </summary>
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the status of the command.
        /// </summary>
        [JsonProperty("status")]
        public WebDriverError Status { get; set; }

        /// <summary>
        /// Gets or sets the value the command returned.
        /// </summary>
        [JsonProperty("value")]
        public T Value { get; set; }
    }
}
