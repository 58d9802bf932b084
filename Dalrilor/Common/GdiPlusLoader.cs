using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Dalrilor.Common
{
    // See
    // https://github.com/xamarin/xamarin-macios/issues/5437

    /// <summary>
    /// Loads native GDI+ libraries. Only works on macOS.
    /// </summary>
    public static class GdiPlusLoader
    {
        /// <summary>
        /// Flag for dlopen so every symbol resolves when the library loads.
        /// </summary>
        private const int RtldNow = 2;

        /// <summary>
        /// Loads the native libraries from GDI+.
        /// </summary>
        /// <exception cref="DllNotFoundException">
        /// <para>
        /// The GDI+ libraries could not be loaded.
        /// </para>
        /// </exception>
        public static void LoadDylib()
        {
            // Returns without doing anything on other systems, so callers may invoke it
            // unconditionally.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return;
            }

            // Looks up a non-public nested type and method of System.Drawing by name.
            MethodInfo nativeMethod = typeof(Image).Assembly
                .GetType("System.Drawing.SafeNativeMethods+Gdip")
                .GetMethod("LoadNativeLibrary", BindingFlags.Static | BindingFlags.NonPublic);

            MethodInfo replacementMethod = typeof(GdiPlusLoader).GetMethod("LoadNativeLibrary", BindingFlags.NonPublic | BindingFlags.Static);
            // Redirects System.Drawing's own loader to LoadNativeLibrary below. Both must be
            // static, parameterless and return IntPtr, or ReplaceMethod throws.
            ClrInjection.ReplaceMethod(replacementMethod, nativeMethod);
        }

        /// <summary>
        /// Calls into the native library loading mechanism.
        /// </summary>
        /// <remarks>
        /// This code is based on the code in <c>SafeNativeMethods+Gdip.LoadNativeLibrary</c>.
        /// </remarks>
        /// <exception cref="DllNotFoundException">
        /// <para>
        /// The GDI+ library could not be loaded.
        /// </para>
        /// </exception>
        private static IntPtr LoadNativeLibrary()
        {
            // Tries the default library search first. Only on failure does it ask the helper
            // library for its own path and look beside it.
            IntPtr ptr = dlopen("libgdiplus.dylib", RtldNow);
            if (ptr == IntPtr.Zero)
            {
                // The buffer holds 1024 characters, and that capacity is passed as the limit.
                StringBuilder assemblyDirectoryPath = new StringBuilder(1024);
                GetGdiPlusPath(assemblyDirectoryPath, assemblyDirectoryPath.Capacity);
                ptr = dlopen(Path.Combine(Path.GetDirectoryName(assemblyDirectoryPath.ToString()), "libgdiplus.dylib"), RtldNow);
            }

            // Returns IntPtr.Zero when both attempts fail.
            return ptr;
        }

        [DllImport("libdl", EntryPoint = "dlopen")]
        private static extern IntPtr dlopen(string fileName, int flag);

        [DllImport("libgdiplus-lighthouse.dylib", EntryPoint = "get_moduleFileName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int GetGdiPlusPath(StringBuilder moduleFileName, int moduleFileNameLength);
    }
}
