using Newtonsoft.Json;
using System;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Selects a window by its name or its handle. Either field works, and both may be sent if they
    /// hold the same value.
    /// </summary>
    public class SetWindowHandleRequest
    {
        /// <summary>
        /// Ensures that the request object is valid; that is,
        /// that, for instance, the request does not include both the
        /// 'name' and 'handle' fields with different values.
        /// </summary>
        /// <param name="request">The object to validate.</param>
        /// <param name="paramName">The name of the parameter that was passed into this object.</param>
        public static void EnsureValid(SetWindowHandleRequest request, string paramName)
        {
            if (request == null)
            {
                throw new ArgumentNullException(paramName);
            }

            // Rejects a request that sets neither field.
            if (request.Name == null && request.Handle == null)
            {
                throw new ArgumentOutOfRangeException(paramName, "You must specify a Window handle");
            }

            // Both fields are allowed when they are equal, because then there is no ambiguity.
            if (request.Name != null && request.Handle != null && request.Name != request.Handle)
            {
                throw new ArgumentOutOfRangeException(paramName, "You cannot specify both the Name and Handle properties. Pick one.");
            }
        }

        /// <summary>
        /// Gets or sets the name of the window to switch to.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("handle")]
        public string Handle { get; set; }
    }
}
