/*
 * Serializable snapshot of a running process: name, command line and id.
 */
namespace Dalrilor.WebDriver.Models
{
    using Dalrilor.Common;
    using System;
    using Newtonsoft.Json;

    public class Process
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("commandLine")]
        public string CommandLine { get; set; }

        [JsonProperty("processId")]
        public int ProcessId { get; set; }

        /// <summary>
        /// Copies the three fields from a RunningProcess into a new Process; null input throws
        /// ArgumentNullException rather than returning null.
        /// </summary>
        public static Process CopyFrom(RunningProcess p)
        {
            if (p == null)
            {
                throw new ArgumentNullException(nameof(p));
            }

            return new Process()
            {
                CommandLine = p.CommandLine,
                Name = p.Name,
                ProcessId = p.ProcessId
            };
        }
    }
}
