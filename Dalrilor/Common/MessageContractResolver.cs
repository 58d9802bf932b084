using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dalrilor.Common
{
    /// <summary>
    /// Method naming according to .NET Core Framework Design Guidelines, properties that
    /// begin with small letter and are matched with json's camel case.
    /// Properties are ordered by their name.
    /// Adapted from https://stackoverflow.com/questions/10752338/json-net-camel-case-all-properties
    /// </summary>
    public class MessageContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // A name given explicitly in JsonProperty is kept as written; only other members are
            // renamed.
            JsonPropertyAttribute attribute = member.GetCustomAttribute<JsonPropertyAttribute>(inherit: true);
            if (attribute == null || attribute.PropertyName == null)
            {
                property.PropertyName = FormatPropertyName(property.PropertyName);
            }

            return property;
        }

        /// <summary>
        /// Lowers only the first character: "DeviceId" becomes "deviceId" and "URL" becomes "uRL".
        /// Null or empty input is returned unchanged.
        /// </summary>
        protected string FormatPropertyName(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return propertyName;
            }

            if (propertyName.Length == 1)
            {
                return char.ToLowerInvariant(propertyName[0]).ToString();
            }

            return char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1);
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // Sorts by final JSON name using the default culture-sensitive comparison, replacing
            // any order set through JsonProperty Order.
            return base.CreateProperties(type, memberSerialization).OrderBy(p => p.PropertyName).ToList();
        }
    }
}
