using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Text;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes the value, passed to the driver.findElement POST method.
    /// </summary>
    public class ElementRequest
    {
        /// <summary>
        /// Gets or sets the strategy to use when selecting a widget.
        /// </summary>
        [JsonProperty("using")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LocatorStrategy Using { get; set; }

        /// <summary>
        /// Gets or sets the value specific to the strategy.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to ignore an element's visibility.
        /// </summary>
        [JsonProperty("ignoreVisibility")]
        public bool IgnoreVisibility { get; set; }

        /// <summary>
        /// Gets or sets the parent element.
        /// </summary>
        [JsonIgnore]
        public string ParentElement { get; set; }

        /// <summary>
        /// Ensures that an <see cref="ElementRequest"/> is valid.
        /// </summary>
        /// <param name="request">The request to check.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        public static void EnsureValid(ElementRequest request, string parameterName)
        {
            // A null request is reported as a missing argument, while bad contents are reported as
            // out of range.
            if (request == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            // Enum.IsDefined rejects numeric values outside the enum; an empty Value string is
            // still accepted, only null is refused.
            if (!Enum.IsDefined(typeof(LocatorStrategy), request.Using) || request.Value == null)
            {
                throw new ArgumentOutOfRangeException(parameterName);
            }
        }

        /// <summary>
        /// Gets the <see cref="string" /> that represents the value of this instance.
        /// </summary>
        /// <returns>
        /// The <see cref="string" /> that represents the value of this instance.
        /// </returns>
        public override string ToString()
        {
            // Builds a readable description for logs, such as "ok (as a child of element 12) using
            // the Id strategy".
            StringBuilder builder = new StringBuilder();

            builder.Append(this.Value);

            if (this.ParentElement != null)
            {
                builder.Append(" (as a child of element ");
                builder.Append(this.ParentElement);
                builder.Append(")");
            }

            // Using prints its enum name, not the JSON string form.
            builder.Append(" using the ");
            builder.Append(this.Using);
            builder.Append(" strategy");

            if (this.IgnoreVisibility)
            {
                builder.Append(" regardless of the element's visibility");
            }

            return builder.ToString();
        }
    }
}
