// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice.Lockdown): the handles of a
// lockdown client and of a started service, and the service descriptor they point at.
namespace iMobileDevice.Lockdown
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// A lockdown client handle (lockdownd_client_t); releasing it calls lockdownd_client_free.
    /// </summary>
    public class LockdownClientHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public LockdownClientHandle()
            : base(true)
        {
        }

        /// <inheritdoc/>
        protected override bool ReleaseHandle()
        {
            return NativeMethods.lockdownd_client_free(this.handle) == LockdownError.Success;
        }
    }

    /// <summary>
    /// The port and SSL flag of a started service (struct lockdownd_service_descriptor).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LockdownServiceDescriptor
    {
        /// <summary>
        /// The device port the service listens on.
        /// </summary>
        public ushort port;

        /// <summary>
        /// Nonzero when the service talks SSL.
        /// </summary>
        public byte ssl_enabled;

        /// <summary>
        /// The UTF-8 service identifier; owned by the descriptor.
        /// </summary>
        public IntPtr identifier;
    }

    /// <summary>
    /// A service descriptor handle (lockdownd_service_descriptor_t); releasing it calls
    /// lockdownd_service_descriptor_free.
    /// </summary>
    public class LockdownServiceDescriptorHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public LockdownServiceDescriptorHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Gets a copy of the descriptor the handle points at.
        /// </summary>
        public LockdownServiceDescriptor Value
        {
            get { return Marshal.PtrToStructure<LockdownServiceDescriptor>(this.handle); }
        }

        /// <inheritdoc/>
        protected override bool ReleaseHandle()
        {
            return NativeMethods.lockdownd_service_descriptor_free(this.handle) == LockdownError.Success;
        }
    }
}
