/*
 * Describes one widget as a JSON node whose children are the same type, so a whole widget tree
 * serializes as nested objects; WidgetExtensions.ToSourceElement fills it from an IWidget,
 * recursing over the children and taking ElementId from the widget's HashCodeString.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;

namespace Dalrilor.WebDriver.Models
{
    public class SourceElement
    {
        [JsonProperty("children")]
        public IEnumerable<SourceElement> Children { get; set; }

        [JsonProperty("className")]
        public string ClassName { get; set; }

        [JsonProperty("classNames")]
        public ICollection<string> ClassNames { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        /// <summary>
        /// RectangleConverter writes this as an object with x, y, width and height, and on read
        /// turns any of those values that comes back null into 0.
        /// </summary>
        [JsonProperty("rectangle")]
        [JsonConverter(typeof(RectangleConverter))]
        public Rectangle Rectangle { get; set; }

        [JsonProperty("properties")]
        public IDictionary<string, object> Properties { get; set; }

        [JsonProperty("elementId")]
        public string ElementId { get; set; }

        [JsonProperty("suggestedXPath")]
        public string SuggestedXPath { get; set; }

        [JsonProperty("visible")]
        public bool Visible { get; set; }
    }
}
