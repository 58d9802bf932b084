/*
 * Reply to a command, holding a message, a success flag and extra objects.
 */
namespace Dalrilor.Automation.Frank
{
    using Dalrilor.Automation.Calabash;
    using Newtonsoft.Json;

    internal class CommandResponse : FranklyResponse
    {
        [JsonProperty(PropertyName = "bonusInformation")]
        public object[] BonusInformation { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }

        /// <summary>
        /// Hides the base static method, so the static type used to call it picks the parser.
        /// </summary>
        public new static FranklyResponse FromJson(string value)
        {
            return JsonConvert.DeserializeObject<CommandResponse>(value);
        }

        /// <summary>
        /// Base checks run first; then a false Success throws FranklyException carrying Message. A
        /// reply without a success key leaves Success false and also throws.
        /// </summary>
        public override void ThrowOnError()
        {
            base.ThrowOnError();

            if (!this.Success)
            {
                throw new FranklyException(this.Message);
            }
        }
    }
}
