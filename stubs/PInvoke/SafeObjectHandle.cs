// Stand-in for the PInvoke.Kernel32 package (namespace PInvoke): the handle of a Windows kernel
// object, closed with CloseHandle.
namespace PInvoke
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// A Windows kernel object handle; releasing it calls CloseHandle.
    /// </summary>
    public class SafeObjectHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeObjectHandle()
            : base(true)
        {
        }

        /// <inheritdoc/>
        protected override bool ReleaseHandle()
        {
            return CloseHandle(this.handle);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
    }
}
