// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice.Plist): the plist handle and
// the libplist functions the project calls.
namespace iMobileDevice.Plist
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// A property list node handle (plist_t); releasing it calls plist_free.
    /// </summary>
    public class PlistHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public PlistHandle()
            : base(true)
        {
        }

        /// <inheritdoc/>
        protected override bool ReleaseHandle()
        {
            NativeMethods.plist_free(this.handle);
            return true;
        }
    }

    /// <summary>
    /// The property list functions (plist_*).
    /// </summary>
    public interface IPlistApi
    {
        /// <summary>
        /// Creates a UID node.
        /// </summary>
        PlistHandle plist_new_uid(ulong val);

        /// <summary>
        /// Serializes a node to XML; <paramref name="length"/> receives the byte length.
        /// </summary>
        void plist_to_xml(PlistHandle plist, out string xml, ref uint length);
    }

    /// <summary>
    /// The <see cref="IPlistApi"/> that calls libplist.
    /// </summary>
    public class PlistApi : IPlistApi
    {
        /// <inheritdoc/>
        public PlistHandle plist_new_uid(ulong val)
        {
            return NativeMethods.plist_new_uid(val);
        }

        /// <inheritdoc/>
        public void plist_to_xml(PlistHandle plist, out string xml, ref uint length)
        {
            NativeMethods.plist_to_xml(plist, out IntPtr native, ref length);
            xml = native == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(native, (int)length);
            if (native != IntPtr.Zero)
            {
                NativeMethods.plist_to_xml_free(native);
            }
        }
    }
}
