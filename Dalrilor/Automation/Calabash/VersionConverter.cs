using Newtonsoft.Json;
using System;

namespace Dalrilor.Automation.Calabash
{
    /// <summary>
    /// A JSON converter which can read version information from Frank.
    /// Depending on configuration files, Frank can return a custom label for its
    /// version string - for example 0.12.3-prerelease1. The converter
    /// removes the custom Frank label.
    /// </summary>
    internal class VersionConverter : JsonConverter
    {
        /// <summary>
        /// Gets a value indicating whether this converter can read JSON.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                // Read-only converter: CanWrite is false, so Newtonsoft writes Version with its
                // default handling and never calls WriteJson.
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this converter can write JSON.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this converter can read and write the specified type of object.
        /// </summary>
        /// <param name="objectType">
        /// Specifies the type of the value to convert.
        /// </param>
        /// <returns>
        /// A value indicating whether this instance can convert the specified object type.
        /// </returns>
        public override bool CanConvert(Type objectType)
        {
            // Handles only System.Version. All other types are left to the serializer's default
            // handling.
            return objectType == typeof(Version);
        }

        /// <summary>
        /// Reads JSON and converts a value to the specified type.
        /// </summary>
        /// <param name="reader">
        /// The JSON data to read.
        /// </param>
        /// <param name="objectType">
        /// The type to convert the value to.
        /// </param>
        /// <param name="existingValue">
        /// The existing value of the object being converted.
        /// </param>
        /// <param name="serializer">
        /// The calling serializer.
        /// </param>
        /// <returns>
        /// The converted value.
        /// </returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Expects a JSON string token. For any other token the cast yields null.
            var readValue = reader.Value as string;

            // If there is a '-' in the version string, e.g. version 0.12.3-prerelease1,
            // strip out everything after the '-' character.
            if (readValue.IndexOf('-') > 0)
            {
                // Example: "0.12.3-prerelease1" becomes "0.12.3". A '-' at index 0 is not cut off,
                // so Version.Parse receives the whole string.
                readValue = readValue.Substring(0, readValue.IndexOf('-'));
            }

            // Version.Parse needs two to four dot-separated numbers. "1" or "0.12.3beta" (a suffix
            // without '-') throws.
            return Version.Parse(readValue);
        }

        /// <summary>
        /// Writes a JSON representation of the provided object value.
        /// </summary>
        /// <param name="writer">
        /// The JSON writer.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="serializer">
        /// The serializer.
        /// </param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not reached through the serializer while CanWrite returns false.
            throw new NotSupportedException();
        }
    }
}
