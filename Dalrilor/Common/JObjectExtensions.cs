/*
 * Reads a named property as a nullable integer, matching the name case-sensitively; a missing
 * property gives null, and present values go through Json.NET's explicit int conversion.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Dalrilor.Common
{
    public static class JObjectExtensions
    {
        public static int? GetTokenValue(this JObject o, string tokenName)
        {
            if (o == null)
            {
                throw new ArgumentNullException(nameof(o));
            }

            if (o.TryGetValue(tokenName, StringComparison.Ordinal, out JToken value))
            {
                return (int)value;
            }
            else
            {
                return null;
            }
        }
    }
}
