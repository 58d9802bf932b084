// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice.Usbmuxd): the device record
// and the libusbmuxd function the project calls.
namespace iMobileDevice.Usbmuxd
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A device record of usbmuxd (usbmuxd_device_info_t).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct UsbmuxdDeviceInfo
    {
        /// <summary>
        /// The usbmuxd handle of the device.
        /// </summary>
        public uint handle;

        /// <summary>
        /// The USB product id.
        /// </summary>
        public uint product_id;

        /// <summary>
        /// The device udid.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 44)]
        public string udid;

        /// <summary>
        /// The connection type (1 USB, 2 network).
        /// </summary>
        public int conn_type;

        /// <summary>
        /// The network address data of a network device.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
        public byte[] conn_data;
    }

    /// <summary>
    /// The usbmuxd functions (usbmuxd_*).
    /// </summary>
    public interface IUsbmuxdApi
    {
        /// <summary>
        /// Looks up a device by udid (null for any), with lookup options as bit flags (2 USB,
        /// 4 network, 8 prefer network).
        /// </summary>
        /// <returns>
        /// 1 when found, 0 when not, negative on error.
        /// </returns>
        int usbmuxd_get_device(string udid, ref UsbmuxdDeviceInfo device, int options);
    }

    /// <summary>
    /// The <see cref="IUsbmuxdApi"/> that calls libusbmuxd.
    /// </summary>
    public class UsbmuxdApi : IUsbmuxdApi
    {
        /// <inheritdoc/>
        public int usbmuxd_get_device(string udid, ref UsbmuxdDeviceInfo device, int options)
        {
            return NativeMethods.usbmuxd_get_device(udid, ref device, options);
        }
    }
}
