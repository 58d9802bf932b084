/*
 * Wraps a native lockdown service descriptor handle, copying its port and SSL flag into properties
 * at construction and disposing the handle on Dispose.
 */
using System;
using iMobileDevice;
using iMobileDevice.Lockdown;

using SafeHandle = System.Runtime.InteropServices.SafeHandle;

namespace Dalrilor.Devices.iOS
{
    internal class ServiceDescriptor : IServiceDescriptor, IDisposable
    {
        private ILibiMobileDevice api;

        public ServiceDescriptor(LockdownServiceDescriptorHandle handle)
            : this(handle, LibiMobileDevice.Instance)
        {
        }

        public ServiceDescriptor(LockdownServiceDescriptorHandle handle, ILibiMobileDevice api)
        {
            // A closed or invalid handle is rejected before anything is read from it.
            if (handle.IsClosed || handle.IsInvalid)
            {
                throw new ArgumentNullException("handle");
            }

            if (api == null)
            {
                throw new ArgumentNullException("api");
            }

            this.api = api;
            this.Handle = handle;
            // The descriptor is read once, so Port and SslEnabled do not track any later change
            // behind the handle.
            LockdownServiceDescriptor descriptor = this.Handle.Value;

            this.Port = descriptor.port;
            // Any positive ssl_enabled value counts as enabled, and 0 counts as disabled.
            this.SslEnabled = descriptor.ssl_enabled > 0;
        }

        public LockdownServiceDescriptorHandle Handle { get; set; }

        public ushort Port { get; private set; }

        public bool SslEnabled { get; private set; }

        public void Dispose()
        {
            this.Handle.Dispose();
        }
    }
}
