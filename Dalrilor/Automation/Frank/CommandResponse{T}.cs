/*
 * Command reply that also carries a typed Value.
 */
namespace Dalrilor.Automation.Frank
{
    using Dalrilor.Automation.Calabash;
    using Newtonsoft.Json;

    internal class CommandResponse<T> : CommandResponse
    {
        /// <summary>
        /// Without an attribute, Newtonsoft.Json matches the key Value by name, ignoring case by
        /// default.
        /// </summary>
        public T Value { get; set; }

        public new static FranklyResponse FromJson(string value)
        {
            return JsonConvert.DeserializeObject<CommandResponse<T>>(value);
        }
    }
}
