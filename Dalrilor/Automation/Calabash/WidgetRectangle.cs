/*
 * Deserialises a widget's bounds and centre as doubles; any of these may be null in the JSON, and
 * the bounds can be turned into a System.Drawing rectangle.
 */
using Newtonsoft.Json;
using System.Drawing;

namespace Dalrilor.Automation.Calabash
{
    internal class WidgetRectangle
    {
        /// <summary>
        /// Gets the y coordinate of the center of the rectangle containing the widget on the device.
        /// </summary>
        [JsonProperty("center_y", Required = Required.AllowNull)]
        public double CenterY { get; set; }

        [JsonProperty("center_x", Required = Required.AllowNull)]
        public double CenterX { get; set; }

        [JsonProperty("height", Required = Required.AllowNull)]
        public double Height { get; set; }

        [JsonProperty("y", Required = Required.AllowNull)]
        public double Y { get; set; }

        [JsonProperty("width", Required = Required.AllowNull)]
        public double Width { get; set; }

        [JsonProperty("x", Required = Required.AllowNull)]
        public double X { get; set; }

        /// <summary>
        /// The int casts truncate toward zero, so x 10.9 and width 20.5 become 10 and 20; the
        /// centre values are not used.
        /// </summary>
        public Rectangle ToRectangle()
        {
            return new Rectangle((int)this.X, (int)this.Y, (int)this.Width, (int)this.Height);
        }
    }
}
