/*
 * Physical width, height and depth as floats, read and written as JSON.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;

    public class Dimensions
    {
        [JsonProperty("width")]
        public float Width { get; set; }

        [JsonProperty("height")]
        public float Height { get; set; }

        [JsonProperty("depth")]
        public float Depth { get; set; }

        /// <summary>
        /// The numbers are formatted with the current culture, so the decimal separator can vary.
        /// </summary>
        public override string ToString()
        {
            return $"{this.Width} x {this.Height} x {this.Depth}";
        }
    }
}
