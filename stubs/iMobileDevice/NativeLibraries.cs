// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice): the names of the native
// libraries and the check whether they load. The names are the Debian sonames (packages
// libimobiledevice6, libplist3 and libusbmuxd6).
namespace iMobileDevice
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Names and load check of the native libraries the bindings call.
    /// </summary>
    internal static class NativeLibraries
    {
        /// <summary>
        /// The libimobiledevice library.
        /// </summary>
        public const string LibiMobileDevice = "libimobiledevice-1.0.so.6";

        /// <summary>
        /// The libplist library.
        /// </summary>
        public const string LibPlist = "libplist-2.0.so.3";

        /// <summary>
        /// The libusbmuxd library.
        /// </summary>
        public const string LibUsbmuxd = "libusbmuxd-2.0.so.6";

        /// <summary>
        /// The C library, for setenv.
        /// </summary>
        public const string LibC = "libc.so.6";

        private static readonly Lazy<bool> Found = new Lazy<bool>(() => CanLoad(LibiMobileDevice) && CanLoad(LibPlist) && CanLoad(LibUsbmuxd));

        /// <summary>
        /// Gets a value indicating whether all three native libraries load.
        /// </summary>
        public static bool LibraryFound
        {
            get { return Found.Value; }
        }

        /// <summary>
        /// Loads a library by name the way DllImport does, and reports whether that worked.
        /// </summary>
        public static bool CanLoad(string name)
        {
            return NativeLibrary.TryLoad(name, typeof(NativeLibraries).Assembly, null, out IntPtr _);
        }
    }
}
