using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides the files and folders that follow from the <see cref="ISettings"/>.
    /// </summary>
    public static class SettingsExtensions
    {
        /// <summary>
        /// The name of a licence file.
        /// </summary>
        private const string LicenseFileName = "Dalrilor.license";

        /// <summary>
        /// Gets the paths of the licence files: the one of the current user first, where a new
        /// licence is written, then the one for all users.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>The paths of the licence files.</returns>
        public static IEnumerable<string> GetLicensePaths(this ISettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            return new[] { Path.Combine(settings.LocalAppData, LicenseFileName), Path.Combine(settings.CommonAppData, LicenseFileName) };
        }

        /// <summary>
        /// Gets the folder in which the Calabash test servers are stored.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>The folder of the test servers.</returns>
        public static string GetCalabashTestServerFolder(this ISettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            return Path.Combine(settings.LocalAppData, "TestServers");
        }
    }
}
