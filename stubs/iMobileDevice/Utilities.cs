// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice): where the native
// libraries and the iproxy tool are found.
namespace iMobileDevice
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Locates the native libraries and the iproxy tool that come with them.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Gets the directory the native libimobiledevice was loaded from: read from the process's
        /// memory map on Linux. When the library does not load, or elsewhere, the application
        /// directory is returned.
        /// </summary>
        public static string GetMobileDeviceDotNetDirectory()
        {
            const string maps = "/proc/self/maps";

            if (NativeLibraries.CanLoad(NativeLibraries.LibiMobileDevice) && File.Exists(maps))
            {
                foreach (string line in File.ReadLines(maps))
                {
                    int start = line.IndexOf('/');
                    if (start >= 0 && line.IndexOf("/libimobiledevice", start, StringComparison.Ordinal) >= 0)
                    {
                        return Path.GetDirectoryName(line.Substring(start));
                    }
                }
            }

            return AppContext.BaseDirectory;
        }

        /// <summary>
        /// Gets the path of the iproxy tool: next to the native libraries, else the first one on the
        /// PATH. When there is none, the path next to the native libraries is returned, so a caller
        /// that checks the file sees it is missing.
        /// </summary>
        public static string GetProxyPath()
        {
            string name = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "iproxy.exe" : "iproxy";
            string local = Path.Combine(GetMobileDeviceDotNetDirectory(), name);

            if (File.Exists(local))
            {
                return local;
            }

            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            foreach (string directory in path.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                string candidate = Path.Combine(directory, name);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }

            return local;
        }
    }
}
