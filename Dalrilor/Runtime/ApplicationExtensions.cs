using System;
using System.Linq;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Contains extension methods for <see cref="IApplication"/>
    /// </summary>
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Gets a value indicating whether this application is a test server.
        /// </summary>
        /// <param name="application">
        /// The application.
        /// </param>
        /// <returns>
        /// <c>true</c> if the application is a test server; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsTestServer(this IApplication application)
        {
            // A null application is rejected before AppId is read.
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // The Android driver doesn't have a .test suffix      
            if (application.AppId.Contains(".test") || application.AppId == "io.selendroid.androiddriver")
            {
                // Contains is ordinal and case-sensitive and matches anywhere in the id.
                // "com.example.test" and "com.example.testing" both count, but "com.example.Test"
                // does not.
                return true;
            }

            return false;
        }
    }
}
