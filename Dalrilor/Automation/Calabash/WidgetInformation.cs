namespace Dalrilor.Automation.Calabash
{
    using Newtonsoft.Json;
    using Dalrilor.Runtime;
    using System.Drawing;
    using System.Numerics;

    /// <summary>
    /// Represents information about a widget. This class is used to deserialize the
    /// JSON file containing information about a widget into a .NET object.
    /// </summary>
    internal class WidgetInformation : IWidgetInformation, IWidgetDisplayInformation
    {
        internal WidgetInformation()
        {
            // Calabash.Android returns 'null' for the 'visible' property when the 'visible' property is true.
            this.Visible = true;
        }

        /// <summary>
        /// AllowNull: each key must appear in the reply, but its value may be null.
        /// </summary>
        [JsonProperty("id", Required = Required.AllowNull)]
        public string Id { get; set; }

        [JsonProperty("enabled", Required = Required.AllowNull)]
        public bool Enabled { get; set; }

        [JsonProperty("contentDescription", Required = Required.AllowNull)]
        public string ContentDescription { get; set; }

        [JsonProperty("text", Required = Required.AllowNull)]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a widget is visible in the UI.
        /// </summary>
        [JsonProperty("visible", Required = Required.AllowNull)]
        public bool Visible { get; set; }

        [JsonProperty("checked", Required = Required.AllowNull)]
        public bool Checked { get; set; }

        [JsonProperty("tag", Required = Required.AllowNull)]
        public string Tag { get; set; }

        /// <summary>
        /// Gets the description of the widget on the device.
        /// </summary>
        [JsonProperty("description", Required = Required.AllowNull)]
        public string Description { get; set; }

        /// <summary>
        /// Gets the name of the widget class on the device.
        /// </summary>
        [JsonProperty("class", Required = Required.AllowNull)]
        public string ClassName { get; set; }

        [JsonProperty("rect", Required = Required.AllowNull)]
        public WidgetRectangle Rectangle { get; set; }

        /// <summary>
        /// The explicit interface view truncates each double toward zero; e.g. x 10.7 and width
        /// 99.9 give X 10 and Width 99.
        /// </summary>
        Rectangle IWidgetDisplayInformation.Rectangle
        {
            get
            {
                return new Rectangle
                {
                    Height = (int)this.Rectangle.Height,
                    Width = (int)this.Rectangle.Width,
                    X = (int)this.Rectangle.X,
                    Y = (int)this.Rectangle.Y,
                };
            }
        }

        /// <summary>
        /// BigInteger accepts hash codes of any size, including values outside the int and long
        /// ranges.
        /// </summary>
        [JsonProperty("hashCode", Required = Required.AllowNull)]
        public BigInteger HashCode { get; set; }

        [JsonProperty("parentHashCode", Required = Required.AllowNull)]
        public BigInteger ParentHashCode { get; set; }

        [JsonProperty("react_test_id", Required = Required.AllowNull)]
        public string ReactTestId { get; set; }

        [JsonProperty("view_tag_native_id", Required = Required.AllowNull)]
        public string ReactNativeId { get; set; }

        /// <summary>
        /// Null or an array of class names, passed through as received.
        /// </summary>
        [JsonProperty("classHierarchy", Required = Required.AllowNull)]
        public string[] ClassHierarchy { get; set; }
    }
}
