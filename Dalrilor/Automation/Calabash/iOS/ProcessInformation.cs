/*
 * Carries one process's details for Newtonsoft.Json: the test package build, process name, bundle
 * identifier and process id, with each JsonProperty name setting the JSON key used.
 */
using Newtonsoft.Json;
using Dalrilor.Primitives;
using System;

namespace Dalrilor.Automation.Calabash.iOS
{
    internal class ProcessInformation : IProcessInformation
    {
        /// <summary>
        /// Newtonsoft.Json reads and writes this Guid as a JSON string.
        /// </summary>
        [JsonProperty("testPackageBuild")]
        public Guid TestPackageBuild
        {
            get;
            set;
        }

        [JsonProperty("processName")]
        public string ProcessName
        {
            get;
            set;
        }

        [JsonProperty("bundleIdentifier")]
        public string BundleIdentifier
        {
            get;
            set;
        }

        [JsonProperty("processIdentifier")]
        public int ProcessId
        {
            get;
            set;
        }
    }
}
