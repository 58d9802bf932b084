namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Runtime.InteropServices;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Resolves the FFmpeg functions of FFmpeg.AutoGen from the libraries which <see cref="FFMpeg"/>
    /// has loaded itself.
    /// </summary>
    internal class FFmpegFunctionResolver : IFunctionResolver
    {
        /// <summary>Gets the handle of a loaded library by its name, e.g. <c>avutil</c>.</summary>
        private readonly Func<string, IntPtr> getOrLoadLibrary;

        /// <summary>
        /// Initializes a new instance of the <see cref="FFmpegFunctionResolver"/> class.
        /// </summary>
        /// <param name="getOrLoadLibrary">Gets the handle of a loaded library by its name.</param>
        public FFmpegFunctionResolver(Func<string, IntPtr> getOrLoadLibrary)
        {
            this.getOrLoadLibrary = getOrLoadLibrary ?? throw new ArgumentNullException(nameof(getOrLoadLibrary));
        }

        /// <inheritdoc/>
        public T GetFunctionDelegate<T>(string libraryName, string functionName, bool throwOnError = true)
        {
            IntPtr library = this.getOrLoadLibrary(libraryName);

            if (library != IntPtr.Zero && NativeLibrary.TryGetExport(library, functionName, out IntPtr address))
            {
                return Marshal.GetDelegateForFunctionPointer<T>(address);
            }

            if (throwOnError)
            {
                throw new EntryPointNotFoundException($"Could not find the function {functionName} in the library {libraryName}.");
            }

            return default(T);
        }
    }
}
