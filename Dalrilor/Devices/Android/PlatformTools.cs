/*
 * Finds the directory that holds adb by asking a native library for a module file name through
 * P/Invoke. On Linux, if that library can't be loaded, it falls back to two fixed install paths. A
 * successful result is cached in a static field, and GetAdbPath appends the executable name for
 * the current OS.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Makes it possible to find the path to the platform tools.
    /// </summary>
    public static class PlatformTools
    {
        /// <summary>
        /// Stays null until a lookup succeeds. A failed lookup throws before this is set, so the
        /// next call tries again.
        /// </summary>
        private static string platformToolsDirectory;

        /// <summary>
        /// Both declarations bind the same native entry point and differ only in CharSet: Ansi here
        /// for non-Windows and Unicode below for Windows, which sets how the StringBuilder buffer
        /// is marshalled.
        /// </summary>
        [DllImport("adk-platform-tools-lighthouse-x64", EntryPoint = "get_moduleFileName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int GetPlatformToolsDirUnix(StringBuilder filename, int length);

        [DllImport("adk-platform-tools-lighthouse-x64", EntryPoint = "get_moduleFileName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int GetPlatformToolsDirWin(StringBuilder filename, int length);

        /// <summary>
        /// Gets the directory to platform tools from the Android SDK, on Linux or Windows.
        /// </summary>
        /// <returns>The platform tools directory.</returns>
        public static string GetPlatformToolsDirectory()
        {
            if (platformToolsDirectory == null)
            {
                // 512-character buffer; its capacity is passed as the length argument so the
                // native side knows the limit.
                var adbPath = new StringBuilder(512);
                int result = 0;

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    result = GetPlatformToolsDirWin(adbPath, adbPath.Capacity);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    try
                    {
                        result = GetPlatformToolsDirUnix(adbPath, adbPath.Capacity);
                    }
                    catch (DllNotFoundException)
                    {
                        // These fallbacks run only when the native library is missing; any other
                        // exception from the call propagates. The fallback is the adb file itself,
                        // and the directory is taken from it later.
                        if (File.Exists("/usr/lib/android-sdk/platform-tools/adb"))
                        {
                            adbPath.Clear();
                            adbPath.Append("/usr/lib/android-sdk/platform-tools/adb");
                            // Resetting result to 0 makes the fallback pass the success check
                            // below.
                            result = 0;
                        }
                        else if (File.Exists("/usr/bin/adb"))
                        {
                            adbPath.Clear();
                            adbPath.Append("/usr/bin/adb");
                            result = 0;
                        }
                        else
                        {
                            throw new Exception(
                                "Could not find adb. Make sure that the adb package has been installed.");
                        }
                    }
                }
                else
                {
                    // Other systems, such as macOS, use the Ansi binding and have no fallback
                    // paths.
                    result = GetPlatformToolsDirUnix(adbPath, adbPath.Capacity);
                }

                // Any non-zero native result throws, so nothing is cached.
                if (result != 0)
                {
                    throw new Exception();
                }

                // The buffer holds a file path, and GetDirectoryName drops the file name, so
                // "/usr/bin/adb" becomes "/usr/bin".
                platformToolsDirectory = Path.GetDirectoryName(adbPath.ToString());
            }

            return platformToolsDirectory;
        }

        /// <summary>
        /// Gets the path to the main <c>adb</c> executable.
        /// </summary>
        /// <returns>ADB path.</returns>
        public static string GetAdbPath()
        {
            // Only Windows gets the ".exe" suffix; every other OS uses the bare name "adb".
            string cmd = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "adb.exe" : "adb";

            return Path.Combine(GetPlatformToolsDirectory(), cmd);
        }
    }
}
