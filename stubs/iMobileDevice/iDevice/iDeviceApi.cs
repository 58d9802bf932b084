// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice.iDevice): the idevice_*
// functions the project calls. idevice_set_socket_type and idevice_set_tcp_endpoint are not in the
// Debian library; they are done here through USBMUXD_SOCKET_ADDRESS, which Debian's libusbmuxd
// reads when it connects to usbmuxd.
namespace iMobileDevice.iDevice
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The device functions (idevice_*).
    /// </summary>
    public interface IiDeviceApi
    {
        /// <summary>
        /// Chooses how usbmuxd is reached. With <see cref="SocketType.SOCKET_TYPE_TCP"/>, the endpoint
        /// of <see cref="idevice_set_tcp_endpoint"/> is used.
        /// </summary>
        iDeviceError idevice_set_socket_type(SocketType value);

        /// <summary>
        /// Sets the host and port of usbmuxd for the TCP socket type.
        /// </summary>
        iDeviceError idevice_set_tcp_endpoint(string host, ushort port);

        /// <summary>
        /// Registers <paramref name="callback"/> for device events. The caller keeps the delegate
        /// alive while it is registered.
        /// </summary>
        iDeviceError idevice_event_subscribe(iDeviceEventCallBack callback, IntPtr userData);

        /// <summary>
        /// Removes the registered callback.
        /// </summary>
        iDeviceError idevice_event_unsubscribe();

        /// <summary>
        /// Lists the udids of the attached devices.
        /// </summary>
        iDeviceError idevice_get_device_list(out ReadOnlyCollection<string> devices, ref int count);

        /// <summary>
        /// Opens a device by udid; a null udid takes the first device.
        /// </summary>
        iDeviceError idevice_new(out iDeviceHandle device, string udid);
    }

    /// <summary>
    /// The <see cref="IiDeviceApi"/> that calls libimobiledevice.
    /// </summary>
    public class iDeviceApi : IiDeviceApi
    {
        private static readonly object EndpointLock = new object();
        private static SocketType socketType = SocketType.SOCKET_TYPE_UNIX;
        private static string endpoint;
        private static iDeviceEventCallBack subscribedCallback;

        /// <inheritdoc/>
        public iDeviceError idevice_set_socket_type(SocketType value)
        {
            lock (EndpointLock)
            {
                socketType = value;
                return ApplyEndpoint();
            }
        }

        /// <inheritdoc/>
        public iDeviceError idevice_set_tcp_endpoint(string host, ushort port)
        {
            if (host == null)
            {
                return iDeviceError.InvalidArg;
            }

            lock (EndpointLock)
            {
                endpoint = $"{host}:{port}";
                return ApplyEndpoint();
            }
        }

        /// <inheritdoc/>
        public iDeviceError idevice_event_subscribe(iDeviceEventCallBack callback, IntPtr userData)
        {
            // The library keeps calling the callback it was given until it is unsubscribed, so the
            // delegate is held here for as long as the library holds it.
            subscribedCallback = callback;
            return NativeMethods.idevice_event_subscribe(callback, userData);
        }

        /// <inheritdoc/>
        public iDeviceError idevice_event_unsubscribe()
        {
            iDeviceError result = NativeMethods.idevice_event_unsubscribe();
            subscribedCallback = null;
            return result;
        }

        /// <inheritdoc/>
        public iDeviceError idevice_get_device_list(out ReadOnlyCollection<string> devices, ref int count)
        {
            var list = new string[0];
            iDeviceError result = NativeMethods.idevice_get_device_list(out IntPtr native, out int nativeCount);

            if (result == iDeviceError.Success && native != IntPtr.Zero)
            {
                try
                {
                    list = new string[nativeCount];
                    for (int i = 0; i < nativeCount; i++)
                    {
                        list[i] = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(native, i * IntPtr.Size));
                    }
                }
                finally
                {
                    NativeMethods.idevice_device_list_free(native);
                }
            }

            devices = new ReadOnlyCollection<string>(list);
            count = list.Length;
            return result;
        }

        /// <inheritdoc/>
        public iDeviceError idevice_new(out iDeviceHandle device, string udid)
        {
            return NativeMethods.idevice_new(out device, udid);
        }

        /// <summary>
        /// Points libusbmuxd at the TCP endpoint once both the TCP socket type and an endpoint are
        /// set; until then it keeps its local socket.
        /// </summary>
        private static iDeviceError ApplyEndpoint()
        {
            if (socketType != SocketType.SOCKET_TYPE_TCP || endpoint == null)
            {
                return iDeviceError.Success;
            }

            const string name = "USBMUXD_SOCKET_ADDRESS";
            Environment.SetEnvironmentVariable(name, endpoint);

            // On Linux the runtime keeps its own copy of the environment, so the native one is set
            // as well.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
                && NativeMethods.setenv(name, endpoint, 1) != 0)
            {
                return iDeviceError.UnknownError;
            }

            return iDeviceError.Success;
        }
    }
}
