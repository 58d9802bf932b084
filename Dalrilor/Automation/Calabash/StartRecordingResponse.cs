using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class StartRecordingResponse : FranklyResponse
    {
        /// <summary>
        /// Parses a JSON representation of <see cref="StartRecordingResponse"/>.
        /// </summary>
        /// <param name="value">
        /// A JSON representation of <see cref="StartRecordingResponse"/>.
        /// </param>
        /// <returns>
        /// A <see cref="FranklyResponse"/>.
        /// </returns>
        public static new FranklyResponse FromJson(string value)
        {
            // A null or empty body returns null instead of a response, so callers must check for
            // null.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // A plain-text reply of exactly "Started" is not JSON and is treated as success. Any
            // other text goes to the JSON parser.
            if (value == "Started")
            {
                return new StartRecordingResponse { Outcome = FranklyOutcome.Success };
            }

            return JsonConvert.DeserializeObject<StartRecordingResponse>(value);
        }
    }
}
