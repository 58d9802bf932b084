/*
 * Serializes a test log together with its entries, under the "entries" key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.WebDriver.Backend.Models
{
    public class TestLogExport : TestLog
    {
        [JsonProperty("entries")]
        public List<TestLogEntry> TestLogEntriesPublic => this.TestLogEntries;
    }
}
