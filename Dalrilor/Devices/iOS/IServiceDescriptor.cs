using System;
using iMobileDevice.Lockdown;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// A service started through lockdown, as <see cref="ILockdownClient.StartService"/> returns it.
    /// Disposing it releases the native descriptor.
    /// </summary>
    public interface IServiceDescriptor : IDisposable
    {
        /// <summary>
        /// Gets the native descriptor of the started service.
        /// </summary>
        LockdownServiceDescriptorHandle Handle { get; }
    }
}
