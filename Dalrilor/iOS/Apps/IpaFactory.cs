/*
 * Static entry points that wrap a stream in an IpaPackage; every overload validates the package on
 * construction, so a stream without the required files throws.
 */
using System.IO;

namespace Dalrilor.iOS.Apps
{
    public static class IpaFactory
    {
        /// <summary>
        /// Opens read-only, because the one-argument IpaPackage constructor passes readOnly as
        /// true.
        /// </summary>
        public static IIpaPackage Open(Stream stream)
        {
            return new IpaPackage(stream);
        }

        public static IIpaPackage Open(Stream stream, bool readOnly)
        {
            return new IpaPackage(stream, readOnly);
        }

        public static IIpaPackage Open(Stream stream, bool readOnly, bool ownsStream)
        {
            // The false argument is skipValidation, so validation still runs; ownsStream is
            // forwarded as given.
            return new IpaPackage(stream, readOnly, false, ownsStream);
        }
    }
}
