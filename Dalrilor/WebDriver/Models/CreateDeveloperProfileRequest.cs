/*
 * Carries the account credentials and a separate password for creating a developer profile, plus a
 * static check that callers run before using a request.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Represents a request to create a developer profile.
    /// </summary>
    public class CreateDeveloperProfileRequest
    {
        [JsonProperty("accountName")]
        public string AccountName { get; set; }

        [JsonProperty("accountPassword")]
        public string AccountPassword { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// A null request throws ArgumentNullException; any of the three strings being null throws
        /// ArgumentOutOfRangeException, both naming paramName. Empty strings pass.
        /// </summary>
        public static void EnsureValid(CreateDeveloperProfileRequest request, string paramName)
        {
            if (request == null)
            {
                throw new ArgumentNullException(paramName);
            }

            if (request.AccountName == null || request.AccountPassword == null || request.Password == null)
            {
                throw new ArgumentOutOfRangeException(paramName);
            }
        }
    }
}
