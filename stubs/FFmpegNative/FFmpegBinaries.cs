// Stand-in for the FFmpeg.Native package (namespace FFmpeg.Native), which shipped FFmpeg builds
// with the program: here the FFmpeg libraries installed on the system are found instead (on Debian
// the packages libavutil57, libavcodec59, libavformat59, libswscale6 and libswresample4 install
// e.g. /usr/lib/x86_64-linux-gnu/libavutil.so.57).
namespace FFmpeg.Native
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Finds the native FFmpeg libraries.
    /// </summary>
    public static class FFmpegBinaries
    {
        /// <summary>
        /// The folders searched for the libraries, in order.
        /// </summary>
        private static readonly string[] SearchPaths = new string[]
        {
            AppContext.BaseDirectory,
            $"/usr/lib/{RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant().Replace("x64", "x86_64").Replace("arm64", "aarch64")}-linux-gnu",
            "/usr/lib",
            "/usr/local/lib",
            "/opt/homebrew/lib",
        };

        /// <summary>
        /// Finds a native FFmpeg library, e.g. <c>avutil</c>.
        /// </summary>
        /// <param name="name">The name of the library, without prefix, version or extension.</param>
        /// <returns>The path of the library with the highest version, or <c>null</c> if none is found.</returns>
        public static string FindFFmpegLibrary(string name)
        {
            string pattern = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? $"{name}-*.dll"
                : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? $"lib{name}.*dylib"
                : $"lib{name}.so*";

            foreach (var path in SearchPaths.Where(Directory.Exists))
            {
                var found = Directory.GetFiles(path, pattern)
                    .OrderByDescending(f => f, StringComparer.Ordinal)
                    .FirstOrDefault();

                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
