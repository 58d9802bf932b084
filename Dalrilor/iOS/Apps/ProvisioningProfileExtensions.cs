using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Provides extension methods for provisioning profile-related objects.
    /// </summary>
    public static class ProvisioningProfileExtensions
    {
        /// <summary>
        /// Generates a file name for the provisioning profile.
        /// </summary>
        /// <param name="profile">
        /// The profile for which to generate a file name.
        /// </param>
        /// <param name="includeUuid">
        /// <c>true</c> if the file name should contain the Uuid; <c>false</c> otherwise.
        /// </param>
        /// <returns>
        /// A file name.
        /// </returns>
        public static string GenerateFileName(this IProvisioningProfile profile, bool includeUuid)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            var name = profile.Name;

            // The set of invalid characters comes from the current platform, so the same profile
            // name can produce different file names on Windows and Unix.
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            if (includeUuid)
            {
                name += "-";
                // With includeUuid, "My:App" becomes "My_App-" followed by the 36-character
                // hyphenated Uuid and ".mobileprovision".
                name += profile.Uuid.ToString("D");
            }

            name += ".mobileprovision";

            return name;
        }
    }
}
