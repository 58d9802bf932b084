using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class StandardResponse : FranklyResponse
    {
        /// <summary>
        /// Typed as object, so nested arrays and objects arrive as Newtonsoft JToken values rather
        /// than typed objects.
        /// </summary>
        [JsonProperty("results")]
        public object Results { get; set; }

        /// <summary>
        /// Parses a JSON representation of <see cref="StandardResponse"/>.
        /// </summary>
        /// <param name="value">
        /// A JSON representation of <see cref="StandardResponse"/>.
        /// </param>
        /// <returns>
        /// A <see cref="FranklyResponse"/>.
        /// </returns>
        public static new FranklyResponse FromJson(string value)
        {
            // Hides the base FromJson so that StandardResponse is the type created.
            return JsonConvert.DeserializeObject<StandardResponse>(value);
        }
    }
}
