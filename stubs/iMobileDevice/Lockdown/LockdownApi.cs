// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice.Lockdown): the lockdownd_*
// functions the project calls.
namespace iMobileDevice.Lockdown
{
    using System;
    using System.Runtime.InteropServices;
    using iMobileDevice.iDevice;
    using iMobileDevice.Plist;

    /// <summary>
    /// The lockdown functions (lockdownd_*).
    /// </summary>
    public interface ILockdownApi
    {
        /// <summary>
        /// Opens a lockdown client on a device without a session.
        /// </summary>
        LockdownError lockdownd_client_new(iDeviceHandle device, out LockdownClientHandle client, string label);

        /// <summary>
        /// Opens a lockdown client on a device, pairing if needed and starting a session.
        /// </summary>
        LockdownError lockdownd_client_new_with_handshake(iDeviceHandle device, out LockdownClientHandle client, string label);

        /// <summary>
        /// Reads the device's user-visible name.
        /// </summary>
        LockdownError lockdownd_get_device_name(LockdownClientHandle client, out string deviceName);

        /// <summary>
        /// Reads a value by domain and key; null for both gives the whole dictionary.
        /// </summary>
        LockdownError lockdownd_get_value(LockdownClientHandle client, string domain, string key, out PlistHandle value);

        /// <summary>
        /// Starts a service on the device.
        /// </summary>
        LockdownError lockdownd_start_service(LockdownClientHandle client, string identifier, out LockdownServiceDescriptorHandle service);

        /// <summary>
        /// Starts a service on the device, passing the escrow bag of the pair record.
        /// </summary>
        LockdownError lockdownd_start_service_with_escrow_bag(LockdownClientHandle client, string identifier, out LockdownServiceDescriptorHandle service);
    }

    /// <summary>
    /// The <see cref="ILockdownApi"/> that calls libimobiledevice.
    /// </summary>
    public class LockdownApi : ILockdownApi
    {
        /// <inheritdoc/>
        public LockdownError lockdownd_client_new(iDeviceHandle device, out LockdownClientHandle client, string label)
        {
            return NativeMethods.lockdownd_client_new(device, out client, label);
        }

        /// <inheritdoc/>
        public LockdownError lockdownd_client_new_with_handshake(iDeviceHandle device, out LockdownClientHandle client, string label)
        {
            return NativeMethods.lockdownd_client_new_with_handshake(device, out client, label);
        }

        /// <inheritdoc/>
        public LockdownError lockdownd_get_device_name(LockdownClientHandle client, out string deviceName)
        {
            LockdownError result = NativeMethods.lockdownd_get_device_name(client, out IntPtr native);
            deviceName = Marshal.PtrToStringUTF8(native);
            NativeMethods.Free(native);
            return result;
        }

        /// <inheritdoc/>
        public LockdownError lockdownd_get_value(LockdownClientHandle client, string domain, string key, out PlistHandle value)
        {
            return NativeMethods.lockdownd_get_value(client, domain, key, out value);
        }

        /// <inheritdoc/>
        public LockdownError lockdownd_start_service(LockdownClientHandle client, string identifier, out LockdownServiceDescriptorHandle service)
        {
            return NativeMethods.lockdownd_start_service(client, identifier, out service);
        }

        /// <inheritdoc/>
        public LockdownError lockdownd_start_service_with_escrow_bag(LockdownClientHandle client, string identifier, out LockdownServiceDescriptorHandle service)
        {
            return NativeMethods.lockdownd_start_service_with_escrow_bag(client, identifier, out service);
        }
    }
}
