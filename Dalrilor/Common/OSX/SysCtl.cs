/*
 * P/Invoke bindings to the libc sysctl call, used to read kernel values on macOS.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.OSX
{
    internal static class SysCtl
    {
        /// <summary>
        /// oldp points to a buffer the caller allocates, and oldlenp gives its size in bytes.
        /// </summary>
        [DllImport("libc", CallingConvention = CallingConvention.Cdecl)]
        public static extern int sysctl(int[] name, int nameLen, IntPtr oldp, ref int oldlenp, IntPtr newp, int newlen);

        /// <summary>
        /// This overload writes an int result straight into oldp.
        /// </summary>
        [DllImport("libc", CallingConvention = CallingConvention.Cdecl)]
        public static extern int sysctl(int[] name, int nameLen, ref int oldp, ref int oldlenp, IntPtr newp, int newlen);
    }
}
