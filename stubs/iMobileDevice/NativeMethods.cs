// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice): the native functions the
// project calls, bound by DllImport to libimobiledevice, libplist and libusbmuxd. Signatures follow
// the C headers of those libraries.
namespace iMobileDevice
{
    using System;
    using System.Runtime.InteropServices;
    using iMobileDevice.iDevice;
    using iMobileDevice.Lockdown;
    using iMobileDevice.Plist;
    using iMobileDevice.Usbmuxd;

    /// <summary>
    /// The native entry points.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern iDeviceError idevice_event_subscribe(iDeviceEventCallBack callback, IntPtr userData);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern iDeviceError idevice_event_unsubscribe();

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern iDeviceError idevice_get_device_list(out IntPtr devices, out int count);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern iDeviceError idevice_device_list_free(IntPtr devices);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern iDeviceError idevice_new(out iDeviceHandle device, [MarshalAs(UnmanagedType.LPUTF8Str)] string udid);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern iDeviceError idevice_free(IntPtr device);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern LockdownError lockdownd_client_new(iDeviceHandle device, out LockdownClientHandle client, [MarshalAs(UnmanagedType.LPUTF8Str)] string label);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern LockdownError lockdownd_client_new_with_handshake(iDeviceHandle device, out LockdownClientHandle client, [MarshalAs(UnmanagedType.LPUTF8Str)] string label);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern LockdownError lockdownd_client_free(IntPtr client);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern LockdownError lockdownd_get_device_name(LockdownClientHandle client, out IntPtr deviceName);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern LockdownError lockdownd_get_value(LockdownClientHandle client, [MarshalAs(UnmanagedType.LPUTF8Str)] string domain, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, out PlistHandle value);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern LockdownError lockdownd_start_service(LockdownClientHandle client, [MarshalAs(UnmanagedType.LPUTF8Str)] string identifier, out LockdownServiceDescriptorHandle service);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern LockdownError lockdownd_start_service_with_escrow_bag(LockdownClientHandle client, [MarshalAs(UnmanagedType.LPUTF8Str)] string identifier, out LockdownServiceDescriptorHandle service);

        [DllImport(NativeLibraries.LibiMobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern LockdownError lockdownd_service_descriptor_free(IntPtr service);

        [DllImport(NativeLibraries.LibPlist, CallingConvention = CallingConvention.Cdecl)]
        public static extern PlistHandle plist_new_uid(ulong val);

        [DllImport(NativeLibraries.LibPlist, CallingConvention = CallingConvention.Cdecl)]
        public static extern void plist_free(IntPtr plist);

        [DllImport(NativeLibraries.LibPlist, CallingConvention = CallingConvention.Cdecl)]
        public static extern void plist_to_xml(PlistHandle plist, out IntPtr xml, ref uint length);

        [DllImport(NativeLibraries.LibPlist, CallingConvention = CallingConvention.Cdecl)]
        public static extern void plist_to_xml_free(IntPtr xml);

        [DllImport(NativeLibraries.LibUsbmuxd, CallingConvention = CallingConvention.Cdecl)]
        public static extern int usbmuxd_get_device([MarshalAs(UnmanagedType.LPUTF8Str)] string udid, ref UsbmuxdDeviceInfo device, int options);

        [DllImport(NativeLibraries.LibC, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int setenv([MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value, int overwrite);

        /// <summary>
        /// Frees memory the native libraries allocated with malloc.
        /// </summary>
        public static unsafe void Free(IntPtr memory)
        {
            NativeMemory.Free((void*)memory);
        }
    }
}
