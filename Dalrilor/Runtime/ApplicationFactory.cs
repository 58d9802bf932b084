using System;
using System.IO;
using Dalrilor.Runtime.Android;
using ApkApplication = Dalrilor.Runtime.Android.Application;
using IpaApplication = Dalrilor.Runtime.iOS.Application;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides helper methods to open mobile applications.
    /// </summary>
    public static class ApplicationFactory
    {
        /// <summary>
        /// Opens an application from a file path.
        /// </summary>
        /// <param name="path">
        /// The path on disk to the application to open.
        /// </param>
        /// <returns>
        /// An <see cref="IApplication"/> instance that represents the opened application.
        /// </returns>
        public static IApplication Open(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // GetExtension includes the dot, so "build/app.apk" gives ".apk". A path without an
            // extension gives an empty string and falls through to the throw.
            string extension = Path.GetExtension(path);

            // The comparison is ordinal and case-sensitive, so "APP.APK" is rejected.
            if (string.Equals(extension, ".apk"))
            {
                return new ApkApplication(path);
            }
            else if (string.Equals(extension, ".ipa"))
            {
                return IpaApplication.Load(path);
            }
            else
            {
                // Any extension other than ".apk" or ".ipa" is refused here.
                throw new ArgumentOutOfRangeException("path");
            }
        }
    }
}
