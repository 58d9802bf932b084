/*
 * Screen resolution, pixel density and diagonal size as JSON.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;

    public class Display
    {
        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("ppi")]
        public int Ppi { get; set; }

        [JsonProperty("diagonal")]
        public float Diagonal { get; set; }

        /// <summary>
        /// Height comes first: Width 1080, Height 1920, Ppi 401, Diagonal 5.5 gives 1920 x 1080
        /// (401 ppi, 5.5 ").
        /// </summary>
        public override string ToString()
        {
            return $"{this.Height} x {this.Width} ({this.Ppi} ppi, {this.Diagonal} \")";
        }
    }
}
