/*
 * Holds three Guid values mapped to the JSON keys taskInstanceUuid, taskUuid and uuid; a missing
 * key leaves Guid.Empty.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using System;

    public class Global
    {
        [JsonProperty("taskInstanceUuid")]
        public Guid TaskInstanceUuid { get; set; }

        [JsonProperty("taskUuid")]
        public Guid TaskUuid { get; set; }

        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }
    }
}
