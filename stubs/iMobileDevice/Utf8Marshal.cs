// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice): reading UTF-8 strings that
// the native libraries hand out.
namespace iMobileDevice
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Copies native UTF-8 strings into managed strings.
    /// </summary>
    public static class Utf8Marshal
    {
        /// <summary>
        /// Copies the NUL-terminated UTF-8 string at <paramref name="ptr"/>. The native memory stays
        /// with its owner (for example the event that carries it), so <paramref name="api"/> frees
        /// nothing here.
        /// </summary>
        /// <returns>
        /// The string, or <see langword="null"/> for a null pointer.
        /// </returns>
        public static string PtrToStringUtf8(IntPtr ptr, ILibiMobileDevice api)
        {
            return Marshal.PtrToStringUTF8(ptr);
        }
    }
}
