/*
 * Carries account name and password for initializing a developer profile, with a static validity
 * check.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Represents a request to initialize a developer profile.
    /// </summary>
    public class InitializeDeveloperProfileRequest
    {
        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("accountPassword")]
        public string AccountPassword { get; set; }

        /// <summary>
        /// Throws ArgumentNullException for a null request and ArgumentOutOfRangeException when
        /// either string is null, both with paramName; empty strings pass.
        /// </summary>
        public static void EnsureValid(InitializeDeveloperProfileRequest request, string paramName)
        {
            if (request == null)
            {
                throw new ArgumentNullException(paramName);
            }

            if (request.AccountName == null || request.AccountPassword == null)
            {
                throw new ArgumentOutOfRangeException(paramName);
            }
        }
    }
}
