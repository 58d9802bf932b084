using Newtonsoft.Json;
using System;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes a request associated with a touch action.
    /// </summary>
    public class TouchRequest
    {
        /// <summary>
        /// Gets or sets the element associated with a touch action.
        /// </summary>
        [JsonProperty("element")]
        public string Element { get; set; }

        /// <summary>
        /// Ensures that a <see cref="TouchRequest"/> is valid.
        /// </summary>
        /// <param name="request">The request to check.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        public static void EnsureValid(TouchRequest request, string parameterName)
        {
            // A null request is reported as a missing argument, a null element as out of range.
            if (request == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            // Only null is rejected; an empty element string passes.
            if (request.Element == null)
            {
                throw new ArgumentOutOfRangeException(parameterName);
            }
        }
    }
}
