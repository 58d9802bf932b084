using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Used to generate and process paths provided in the settings.
    /// </summary>
    public static class SettingsPath
    {
        /// <summary>
        /// Gets the full path of a given path, relative to a specified directory.
        /// </summary>
        /// <param name="directory">
        /// The directory to which path may be relative.
        /// </param>
        /// <param name="path">
        /// The path for which to find the full path.
        /// </param>
        /// <returns>
        /// If <paramref name="path"/> contains invalid characters, <see langword="null"/>.
        /// If <paramref name="path"/> is an absolute path, then <paramref name="path"/> is returned.
        /// If <paramref name="directory"/> contains invalid characters, <see langword="null"/>.
        /// Otherwise, a string which contains the concatenation of <paramref name="directory"/>
        /// and <paramref name="path"/>.
        /// </returns>
        public static string GetFullPath(string directory, string path)
        {
            if (path == null)
            {
                return null;
            }

            // Invalid characters give null rather than an exception from the Path calls below.
            if (path.Any(p => Path.GetInvalidPathChars().Contains(p)))
            {
                return null;
            }

            // Rooted paths are returned unchanged and directory is ignored: "C:\a.txt" stays
            // "C:\a.txt".
            if (Path.IsPathRooted(path))
            {
                return path;
            }

            // Only reached for relative paths, so a null directory matters only then.
            if (directory == null)
            {
                return null;
            }

            if (directory.Any(p => Path.GetInvalidPathChars().Contains(p)))
            {
                return null;
            }

            // Directory "C:\settings" and path "logs\run.txt" give "C:\settings\logs\run.txt".
            // ".." segments are kept, not resolved.
            return Path.Combine(directory, path);
        }

        /// <summary>
        /// Finds autocomplete suggestions for a path.
        /// </summary>
        /// <param name="path">
        /// The path that is being typed.
        /// </param>
        /// <returns>
        /// A list of values that contains zero more or more autocompletion suggestions for the
        /// specified <paramref name="path"/>.
        /// </returns>
        public static IEnumerable<string> GetAutocompleteSuggestions(string path)
        {
            if (path == null)
            {
                return Array.Empty<string>();
            }

            if (path.Any(p => Path.GetInvalidPathChars().Contains(p)))
            {
                return Array.Empty<string>();
            }

            // A relative input gives no suggestions, because there is no base directory to search.
            if (!Path.IsPathRooted(path))
            {
                return Array.Empty<string>();
            }

            // "C:\data\ab" splits into directory "C:\data" and prefix "ab". A root such as "C:\"
            // gives a null directory, which fails the check below.
            string directory = Path.GetDirectoryName(path);
            string file = Path.GetFileName(path);

            if (!Directory.Exists(directory))
            {
                return Array.Empty<string>();
            }

            // Matches files and directories whose names start with the prefix. Full paths are
            // returned.
            return Directory.GetFileSystemEntries(directory, $"{file}*");
        }
    }
}
