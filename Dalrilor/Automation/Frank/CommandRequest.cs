/*
 * Request that carries a command name and string arguments as JSON, and records CommandResponse as
 * the type its reply is read into.
 */
namespace Dalrilor.Automation.Frank
{
    using Dalrilor.Automation.Calabash;
    using Newtonsoft.Json;

    internal class CommandRequest : FranklyRequest
    {
        public CommandRequest()
        {
            this.ResponseType = typeof(CommandResponse);
        }

        [JsonProperty("command")]
        public string Command { get; set; }

        [JsonProperty("arguments")]
        public string[] Arguments { get; set; }
    }
}
