/*
 * Holds one process's details read from JSON; the attributes bind the lowercase keys processname,
 * packagepaths, packagenames and pid regardless of the C# property names.
 */
using Newtonsoft.Json;
using Dalrilor.Primitives;

namespace Dalrilor.Automation.Calabash.Android
{
    internal class ProcessInformation : IProcessInformation
    {
        [JsonProperty("processname")]
        public string ProcessName { get; set; }

        [JsonProperty("packagepaths")]
        public string[] PackagePaths { get; set; }

        [JsonProperty("packagenames")]
        public string[] PackageNames { get; set; }

        [JsonProperty("pid")]
        public int ProcessId { get; set; }
    }
}
