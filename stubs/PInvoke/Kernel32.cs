// Stand-in for the PInvoke.Kernel32 package (namespace PInvoke): the kernel32 functions, flags and
// constants the project calls. Windows only.
namespace PInvoke
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// kernel32.dll functions.
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        /// Process access rights for <see cref="OpenProcess"/>.
        /// </summary>
        [Flags]
        public enum ProcessAccess : uint
        {
            PROCESS_QUERY_INFORMATION = 0x0400,
        }

        /// <summary>
        /// The standard devices for <see cref="GetStdHandle"/>.
        /// </summary>
        public enum StdHandle
        {
            STD_OUTPUT_HANDLE = -11,
        }

        /// <summary>
        /// Console screen buffer modes for <see cref="GetConsoleMode"/> and
        /// <see cref="SetConsoleMode"/>.
        /// </summary>
        [Flags]
        public enum ConsoleBufferModes : uint
        {
            ENABLE_VIRTUAL_TERMINAL_PROCESSING = 0x0004,
            DISABLE_NEWLINE_AUTO_RETURN = 0x0008,
        }

        /// <summary>
        /// Opens a process; an invalid handle when that fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeObjectHandle OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        /// <summary>
        /// Tells whether a process runs under WOW64.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool IsWow64Process(SafeObjectHandle hProcess, out bool Wow64Process);

        /// <summary>
        /// Gets the handle of a standard device; the handle is not to be closed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetStdHandle(StdHandle nStdHandle);

        /// <summary>
        /// Reads the mode of a console buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetConsoleMode(IntPtr hConsoleHandle, out ConsoleBufferModes lpMode);

        /// <summary>
        /// Sets the mode of a console buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetConsoleMode(IntPtr hConsoleHandle, ConsoleBufferModes dwMode);
    }
}
