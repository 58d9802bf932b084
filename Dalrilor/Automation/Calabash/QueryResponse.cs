using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class QueryResponse<T> : FranklyResponse
    {
        /// <summary>
        /// Null when the reply omits results. Each element must deserialize as T.
        /// </summary>
        [JsonProperty("results")]
        public T[] Results { get; set; }

        /// <summary>
        /// Parses a JSON representation of <see cref="QueryResponse{T}"/>.
        /// </summary>
        /// <param name="value">
        /// A JSON representation of <see cref="QueryResponse{T}"/>.
        /// </param>
        /// <returns>
        /// A <see cref="FranklyResponse"/>.
        /// </returns>
        public static new FranklyResponse FromJson(string value)
        {
            // Hides the base FromJson. It must be called on this type to produce QueryResponse<T>.
            return JsonConvert.DeserializeObject<QueryResponse<T>>(value);
        }
    }
}
