using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalrilor.Common;
using System;
using System.Drawing;

namespace Dalrilor.WebDriver
{
    /// <summary>
    /// Serializes instances of <see cref="Rectangle"/>.
    /// </summary>
    public class RectangleConverter: JsonConverter
    {
        /// <summary>
        /// Writes a value as a <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value to convert.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast unboxes, so a null or non-Rectangle value throws here; CanConvert keeps
            // only Rectangle values on this path.
            var rectangle = (Rectangle)value;
            (JObject.FromObject(new { x = rectangle.X, y = rectangle.Y, width = rectangle.Width, height = rectangle.Height })).WriteTo(writer);
        }

        /// <summary>
        /// Reads an instance of <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="objectType">The type of the object.</param>
        /// <param name="existingValue">The existing value.</param>
        /// <param name="serializer">The serializer.</param>
        /// <returns>
        /// The deserialized object.
        /// </returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var item = JObject.Load(reader);

            // A missing coordinate falls back to 0, so a partial object such as {"x": 5} reads as
            // a rectangle at (5, 0) with zero size.
            var x = item.GetTokenValue("x") ?? 0;
            var y = item.GetTokenValue("y") ?? 0;
            var width = item.GetTokenValue("width") ?? 0;
            var height = item.GetTokenValue("height") ?? 0;

            // Width and height are not checked, so negative values pass through into the Rectangle
            // unchanged.
            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>
        /// <c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanConvert(Type objectType)
        {
            // Only the exact Rectangle type matches; a nullable Rectangle is a different type and
            // is not handled by this converter.
            return objectType == typeof(Rectangle);
        }
    }
}
