/*
 * Converts Rectangle and RectangleF, plain or nullable, to and from a JSON object with X, Y, Width
 * and Height members. Writing emits the four values as numbers; reading matches names without
 * regard to case, accepts numeric strings and uses zero for any absent member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    internal class StringRectangleConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject o;

            // A null value matches neither test and throws NotSupportedException.
            if (value is Rectangle || value is Rectangle?)
            {
                Rectangle rectangle = (Rectangle)value;

                o = JObject.FromObject(new
                {
                    rectangle.X,
                    rectangle.Y,
                    rectangle.Width,
                    rectangle.Height
                });
            }
            else if (value is RectangleF || value is RectangleF?)
            {
                RectangleF rectangle = (RectangleF)value;

                o = JObject.FromObject(new
                {
                    rectangle.X,
                    rectangle.Y,
                    rectangle.Width,
                    rectangle.Height
                });
            }
            else
            {
                throw new NotSupportedException();
            }

            o.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject o = JObject.Load(reader);

            // Example: {"x":"10.5","Y":"2","width":"100"} gives X 10.5, Y 2, Width 100 and Height
            // 0, since height is missing.
            float x = GetTokenValue(o, nameof(RectangleF.X));
            float y = GetTokenValue(o, nameof(RectangleF.Y));
            float width = GetTokenValue(o, nameof(RectangleF.Width));
            float height = GetTokenValue(o, nameof(RectangleF.Height));

            if (objectType == typeof(RectangleF) || objectType == typeof(RectangleF?))
            {
                return new RectangleF(x, y, width, height);
            }
            else if (objectType == typeof(Rectangle) || objectType == typeof(Rectangle?))
            {
                // The int casts truncate toward zero, so an X of 10.5 becomes 10.
                return new Rectangle((int)x, (int)y, (int)width, (int)height);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // Accepts exactly the four types that WriteJson and ReadJson handle.
            return objectType == typeof(Rectangle) || objectType == typeof(Rectangle?) ||
                objectType == typeof(RectangleF) || objectType == typeof(RectangleF?);
        }

        /// <summary>
        /// Returns 0 for an absent member; a string token is parsed with the invariant culture by
        /// the float conversion.
        /// </summary>
        private static float GetTokenValue(JObject o, string tokenName)
        {
            if (!o.TryGetValue(tokenName, StringComparison.InvariantCultureIgnoreCase, out JToken value))
            {
                return 0F;
            }

            return (float)value;
        }
    }
}
