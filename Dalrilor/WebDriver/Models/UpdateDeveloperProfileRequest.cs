using System;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Credentials used to update the developer profile.
    /// </summary>
    public class UpdateDeveloperProfileRequest
    {
        /// <summary>
        /// Ensures that the request object is valid; that is, that the required
        /// values are set.
        /// </summary>
        /// <param name="request">The object to validate.</param>
        /// <param name="paramName">The name of the parameter that was passed into this object.</param>
        public static void EnsureValid(UpdateDeveloperProfileRequest request, string paramName)
        {
            if (request == null)
            {
                throw new ArgumentNullException(paramName);
            }

            // Empty strings pass this check. Only null values are rejected.
            if (request.AccountName == null || request.AccountPassword == null)
            {
                throw new ArgumentOutOfRangeException(paramName);
            }
        }

        /// <summary>
        /// Gets the account name.
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// Gets the account password.
        /// </summary>
        public string AccountPassword { get; set; }
    }
}
