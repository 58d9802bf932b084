// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice.iDevice): the error codes,
// events, handle and socket setting of libimobiledevice's idevice_* functions.
namespace iMobileDevice.iDevice
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Result codes of the idevice_* functions (idevice_error_t).
    /// </summary>
    public enum iDeviceError
    {
        Success = 0,
        InvalidArg = -1,
        UnknownError = -2,
        NoDevice = -3,
        NotEnoughData = -4,
        SslError = -6,
        Timeout = -7,
    }

    /// <summary>
    /// The kind of a device event (enum idevice_event_type).
    /// </summary>
    public enum iDeviceEventType
    {
        DeviceAdd = 1,
        DeviceRemove = 2,
        DevicePaired = 3,
    }

    /// <summary>
    /// How the library reaches usbmuxd: its local socket, or a TCP endpoint set by
    /// <see cref="IiDeviceApi.idevice_set_tcp_endpoint"/>.
    /// </summary>
    public enum SocketType
    {
        SOCKET_TYPE_UNIX = 1,
        SOCKET_TYPE_TCP = 2,
    }

    /// <summary>
    /// A device event as the native library passes it to the callback (idevice_event_t).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct iDeviceEvent
    {
        /// <summary>
        /// The kind of event.
        /// </summary>
        public iDeviceEventType @event;

        /// <summary>
        /// The UTF-8 udid of the device; owned by the library.
        /// </summary>
        public IntPtr udid;

        /// <summary>
        /// The connection type (USB or network).
        /// </summary>
        public int conn_type;
    }

    /// <summary>
    /// The callback that receives device events (idevice_event_cb_t).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void iDeviceEventCallBack(ref iDeviceEvent @event, IntPtr userData);

    /// <summary>
    /// Thrown for an idevice_* result other than <see cref="iDeviceError.Success"/>.
    /// </summary>
    public class iDeviceException : Exception
    {
        public iDeviceException(iDeviceError errorCode)
            : base($"An iDevice error occurred. The error code was {errorCode}.")
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the result code.
        /// </summary>
        public iDeviceError ErrorCode { get; private set; }
    }

    /// <summary>
    /// Turns a failing result code into an exception.
    /// </summary>
    public static class iDeviceErrorExtensions
    {
        /// <summary>
        /// Throws an <see cref="iDeviceException"/> unless <paramref name="value"/> is
        /// <see cref="iDeviceError.Success"/>.
        /// </summary>
        public static void ThrowOnError(this iDeviceError value)
        {
            if (value != iDeviceError.Success)
            {
                throw new iDeviceException(value);
            }
        }
    }

    /// <summary>
    /// A device handle (idevice_t); releasing it calls idevice_free.
    /// </summary>
    public class iDeviceHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public iDeviceHandle()
            : base(true)
        {
        }

        /// <inheritdoc/>
        protected override bool ReleaseHandle()
        {
            return NativeMethods.idevice_free(this.handle) == iDeviceError.Success;
        }
    }
}
