using System;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Converts Android versions.
    /// </summary>
    public static class AndroidVersions
    {
        /// <summary>
        /// Gets the Android version with the specified name.
        /// </summary>
        /// <param name="version">
        /// The version of Android.
        /// </param>
        /// <returns>
        /// The <see cref="Version"/> that corresponds to <paramref name="version"/>.
        /// </returns>
        public static Version GetVersion(string version)
        {
            // Stays null only until the fallback below replaces it, so the method never returns
            // null.
            Version parsedVersion = null;

            // A null, empty or non-numeric string fails to parse; "7.1" succeeds and returns
            // version 7.1.
            if (!Version.TryParse(version, out parsedVersion))
            {
                // Unparseable input maps to the highest known version, since int.MaxValue falls
                // through to the default case.
                parsedVersion = FromApiLevel(int.MaxValue);
            }

            return parsedVersion;
        }

        /// <summary>
        /// Returns the android version that corresponds to a specific API level,
        /// as seen in https://source.android.com/source/build-numbers
        /// </summary>
        /// <param name="apiLevel">
        /// The API level for which to return the version code.
        /// </param>
        /// <returns>
        /// The android version that corresponds to <paramref name="apiLevel"/>.
        /// </returns>
        public static Version FromApiLevel(int apiLevel)
        {
            // Zero and negative levels have no Android release and are rejected before the table
            // is consulted.
            if (apiLevel <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(apiLevel));
            }

            // Each case is a fixed pairing of API level to release; some levels map to three-part
            // versions, such as 6 to 2.0.1.
            switch (apiLevel)
            {
                case 1:
                    return new Version(1, 0);
                case 2:
                    return new Version(1, 1);
                case 3:
                    return new Version(1, 5);
                case 4:
                    return new Version(1, 6);
                case 5:
                    return new Version(2, 0);
                case 6:
                    return new Version(2, 0, 1);
                case 7:
                    return new Version(2, 1);
                case 8:
                    return new Version(2, 2);
                case 9:
                    return new Version(2, 3);
                case 10:
                    return new Version(2, 3, 3);
                case 11:
                    return new Version(3, 0);
                case 12:
                    return new Version(3, 1);
                case 13:
                    return new Version(3, 2);
                case 14:
                    return new Version(4, 0, 1);
                case 15:
                    return new Version(4, 0, 3);
                case 16:
                    return new Version(4, 1);
                case 17:
                    return new Version(4, 2);
                case 18:
                    return new Version(4, 3);
                case 19:
                    return new Version(4, 4);
                case 20:
                    // Level 20 has no entry in this table and throws the same exception as a
                    // non-positive level.
                    throw new ArgumentOutOfRangeException(nameof(apiLevel));
                case 21:
                    return new Version(5, 0);
                case 22:
                    return new Version(5, 1);
                case 23:
                    return new Version(6, 0);
                case 24:
                    return new Version(7, 0);
                case 25:
                    return new Version(7, 1);
                case 26:
                    return new Version(8, 0);
                case 27:
                    return new Version(8, 1);
                // Level 28 and every higher level collapse to 9.0, so 29 and 35 both return 9.0.
                case 28:
                default:
                    return new Version(9, 0);
            }
        }
    }
}
