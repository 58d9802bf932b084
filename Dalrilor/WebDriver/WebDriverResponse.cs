/*
 * Envelope serialized as JSON with sessionId, status and value fields; SessionId is nullable so
 * that a response can carry no session.
 */
using Newtonsoft.Json;
using Dalrilor.Primitives;
using System;

namespace Dalrilor.WebDriver
{
    public class WebDriverResponse
    {
        [JsonProperty("sessionId")]
        public Guid? SessionId { get; set; }

        [JsonProperty("status")]
        public WebDriverError Status { get; set; }

        [JsonProperty("value")]
        public object Value { get; set; }
    }
}
