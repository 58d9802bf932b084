/*
 * Converts Point and PointF, plain or nullable, to and from a JSON object with X and Y members.
 * Reading accepts numbers or numeric strings under either letter case and fills a missing member
 * with zero; writing emits both coordinates as numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    internal class StringPointConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject o;

            // A boxed nullable is either null or a boxed Point, so the nullable test matches the
            // same values; a null value falls through to NotSupportedException.
            if (value is Point || value is Point?)
            {
                Point point = (Point)value;

                o = JObject.FromObject(new
                {
                    point.X,
                    point.Y
                });
            }
            else if (value is PointF || value is PointF?)
            {
                PointF point = (PointF)value;

                o = JObject.FromObject(new
                {
                    point.X,
                    point.Y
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

            float x = GetTokenValue(o, nameof(PointF.X));
            float y = GetTokenValue(o, nameof(PointF.Y));

            if (objectType == typeof(PointF) || objectType == typeof(PointF?))
            {
                return new PointF(x, y);
            }
            else if (objectType == typeof(Point) || objectType == typeof(Point?))
            {
                // The int casts truncate toward zero, so 12.7 becomes 12 and -3.5 becomes -3.
                return new Point((int)x, (int)y);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Point) || objectType == typeof(Point?) ||
                objectType == typeof(PointF) || objectType == typeof(PointF?);
        }

        private static float GetTokenValue(JObject o, string tokenName)
        {
            // Name matching ignores case, so x and X both match; an absent member reads as 0.
            if (!o.TryGetValue(tokenName, StringComparison.InvariantCultureIgnoreCase, out JToken value))
            {
                return 0F;
            }

            // The explicit float conversion parses a string token with the invariant culture,
            // which handles coordinates sent as strings.
            return (float)value;
        }
    }
}
