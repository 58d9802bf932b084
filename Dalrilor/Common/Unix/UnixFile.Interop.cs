/*
 * Declares P/Invoke entry points into the runtime's System.Native shim for stat, chmod and the
 * effective user and group ids.
 */
namespace Dalrilor.Common.Unix
{
    using System.Runtime.InteropServices;

    internal class NativeMethods
    {
        internal const string SystemNative = "System.Native";

        /// <summary>
        /// SetLastError lets callers read errno through Marshal.GetLastWin32Error after a non-zero
        /// return.
        /// </summary>
        [DllImport(SystemNative, EntryPoint = "SystemNative_Stat", SetLastError = true)]
        internal extern static int Stat(string path, out FileStatus output);

        [DllImport(SystemNative, EntryPoint = "SystemNative_ChMod", SetLastError = true)]
        internal extern static int ChMod(string path, int mode);

        [DllImport(SystemNative, EntryPoint = "SystemNative_GetEUid")]
        internal extern static uint GetEUid();

        [DllImport(SystemNative, EntryPoint = "SystemNative_GetEGid")]
        internal extern static uint GetEGid();
    }
}
