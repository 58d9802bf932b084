using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalrilor.Automation.Calabash
{
    internal class SpyResponse : FranklyResponse
    {
        /// <summary>
        /// Has no JsonProperty attribute, so it is filled from the "results" key through
        /// Newtonsoft's case-insensitive name matching.
        /// </summary>
        public Collection<Dictionary<string, object>> Results { get; set; }

        /// <summary>
        /// Parses a JSON representation of <see cref="SpyResponse"/>.
        /// </summary>
        /// <param name="value">
        /// A JSON representation of <see cref="SpyResponse"/>.
        /// </param>
        /// <returns>
        /// A <see cref="FranklyResponse"/>.
        /// </returns>
        public static new FranklyResponse FromJson(string value)
        {
            // Hides the base FromJson so that SpyResponse is the type created.
            return JsonConvert.DeserializeObject<SpyResponse>(value);
        }
    }
}
