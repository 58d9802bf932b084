/*
 * Holds the JSON description of one element as the browser driver returns it, with each property
 * bound to a lowercase JSON key; the rectangle is read through RectangleConverter rather than
 * default serialization.
 */
namespace Dalrilor.WebDriver.Interpreters
{
    using System.Drawing;
    using Newtonsoft.Json;
    using Dalrilor.Automation;
    using Dalrilor.Runtime;
    using Dalrilor.WebDriver.Models;
    using System.Numerics;

    /// <summary>
    /// Proves an implementation of <see cref="IWidgetInformation"/> for web driver.
    /// </summary>
    public class WebDriverWidgetInformation : IWidgetInformation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("visible")]
        public bool Visible { get; set; }

        [JsonProperty("class")]
        public string ClassName { get; set; }

        /// <summary>
        /// Stored as BigInteger so a "hashCode" number of any size can be read.
        /// </summary>
        [JsonProperty("hashCode")]
        public BigInteger HashCode { get; set; }

        [JsonProperty("rectangle")]
        [JsonConverter(typeof(RectangleConverter))]
        public Rectangle Rectangle { get; set; }
    }
}
