using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class QueryOperationResponse<T> : FranklyResponse
    {
        /// <summary>
        /// Null when the reply has no results key. Each entry must deserialize as T, or parsing
        /// throws.
        /// </summary>
        [JsonProperty(PropertyName = "results")]
        public T[] Results { get; set; }

        /// <summary>
        /// Parses a JSON representation of <see cref="QueryOperationResponse{T}"/>.
        /// </summary>
        /// <param name="value">
        /// A JSON representation of <see cref="QueryOperationResponse{T}"/>.
        /// </param>
        /// <returns>
        /// A <see cref="FranklyResponse"/>.
        /// </returns>
        public static new FranklyResponse FromJson(string value)
        {
            // Hides the base FromJson so that the generic response type is the one created.
            return JsonConvert.DeserializeObject<QueryOperationResponse<T>>(value);
        }
    }
}
