/*
 * Turns on ANSI escape sequence handling for console output once per process and caches the
 * result. Non-Windows platforms are reported as supported without any change. On Windows, virtual
 * terminal processing is switched on in the console mode of standard output.
 */
namespace Dalrilor.Common.IO
{
    using PInvoke;
    using System.Runtime.InteropServices;

    public static class AnsiConsole
    {
        /// <summary>
        /// null means no attempt yet; after the first Enable call it holds the cached result,
        /// including a failure.
        /// </summary>
        private static bool? enabled;

        public static bool Enable()
        {
            if (!enabled.HasValue)
            {
                enabled = TryEnable();
            }

            return enabled.Value;
        }

        private static bool TryEnable()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return true;
            }

            var stdOut = Kernel32.GetStdHandle(Kernel32.StdHandle.STD_OUTPUT_HANDLE);
            // Fails when standard output is not a console, for example when it is redirected to a
            // file, and Enable then reports false.
            if (!Kernel32.GetConsoleMode(stdOut, out var lpMode))
            {
                return false;
            }

            // The existing mode flags are kept and the two new flags are OR-ed in.
            lpMode |= Kernel32.ConsoleBufferModes.ENABLE_VIRTUAL_TERMINAL_PROCESSING | Kernel32.ConsoleBufferModes.DISABLE_NEWLINE_AUTO_RETURN;

            if (!Kernel32.SetConsoleMode(stdOut, lpMode))
            {
                return false;
            }

            return true;
        }
    }
}
