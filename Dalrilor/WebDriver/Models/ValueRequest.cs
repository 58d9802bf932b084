using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes the value, passed to the driver.sendKeys POST method.
    /// </summary>
    public class ValueRequest
    {
        /// <summary>
        /// Gets or sets the names of the text of keys to send.
        /// </summary>
        [JsonProperty("value")]
        public IEnumerable<string> Value { get; set; }

        /// <summary>
        /// Ensures that a <see cref="ValueRequest"/> is valid.
        /// </summary>
        /// <param name="request">The request to check.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        public static void EnsureValid(ValueRequest request, string parameterName)
        {
            if (request == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            // Count enumerates the sequence; an empty list counts as invalid, but a list holding
            // empty strings passes.
            if (request.Value == null || request.Value.Count() == 0)
            {
                throw new ArgumentOutOfRangeException(parameterName);
            }
        }
    }
}
