/*
 * A stack frame for JSON output. ClassName and MethodName start as empty strings, so they are
 * written as "" unless set to null, while an unset FileName is omitted. LineNumber is an int and
 * cannot be null, so it is always written, as 0 when unset.
 */
using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    public class StackFrame
    {
        public StackFrame()
        {
            this.ClassName = string.Empty;
            this.MethodName = string.Empty;
        }

        [JsonProperty("fileName", NullValueHandling = NullValueHandling.Ignore)]
        public string FileName { get; set; }

        [JsonProperty("className", NullValueHandling = NullValueHandling.Ignore)]
        public string ClassName { get; set; }

        [JsonProperty("methodName", NullValueHandling = NullValueHandling.Ignore)]
        public string MethodName { get; set; }

        [JsonProperty("lineNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int LineNumber { get; set; }
    }
}
