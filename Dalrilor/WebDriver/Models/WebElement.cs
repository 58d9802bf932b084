using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Represents a container that contains a reference to a WebElement instance.
    /// </summary>
    public class WebElement
    {
        /// <summary>
        /// Gets or sets the element that is retrieved.
        /// </summary>
        [JsonProperty("ELEMENT")]
        public string Element { get; set; }

        /// <summary>
        /// Gets the <see cref="string" /> that represents the value of this instance.
        /// </summary>
        /// <returns>
        /// The <see cref="string" /> that represents the value of this instance.
        /// </returns>
        public override string ToString()
        {
            // Produces text like "ELEMENT: 1234" for logs.
            return "ELEMENT: " + this.Element;
        }
    }
}
