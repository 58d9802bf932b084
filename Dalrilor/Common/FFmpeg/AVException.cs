namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Buffers;
    using System.Runtime.Serialization;

    /// <summary>
    /// A <see cref="AVException"/> exception is thrown when FFMpeg encounters an error.
    /// </summary>
    [Serializable]
    public class AVException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AVException"/> class.
        /// </summary>
        /// <param name="ffmpeg">
        /// Provides access to the native functionality of FFMpeg.
        /// </param>
        /// <param name="error">
        /// The error code which caused this exception.
        /// </param>
        public AVException(IFFmpeg ffmpeg, AVError error)
            : base(GetErrorMessage(ffmpeg, error))
        {
            // Error keeps the typed code, and HResult carries the same value so callers that catch
            // Exception can still read it.
            this.Error = error;
            this.HResult = (int)error;
        }

        /// <inheritdoc/>
        protected AVException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the error code which caused this exception.
        /// </summary>
        public AVError Error { get; private set; }

        /// <summary>
        /// Gets the error message for a specific error.
        /// </summary>
        /// <param name="ffmpeg">
        /// Provides access to the native functionality of FFMpeg.
        /// </param>
        /// <param name="error">
        /// The error for which to retrieve the error message.
        /// </param>
        /// <returns>
        /// The error message for the specified error.
        /// </returns>
        public static unsafe string GetErrorMessage(IFFmpeg ffmpeg, AVError error)
        {
            if (ffmpeg == null)
            {
                throw new ArgumentNullException(nameof(ffmpeg));
            }

            // Rent may return an array longer than 1024 bytes; its real length is passed to
            // av_strerror, so the whole array can be used. Renting avoids allocating a buffer per
            // exception.
            byte[] buffer = ArrayPool<byte>.Shared.Rent(1024);

            try
            {
                // Pinning keeps the GC from moving the array while native code writes into it.
                fixed (byte* ptr = buffer)
                {
                    ffmpeg.av_strerror((int)error, ptr, (ulong)buffer.LongLength);
                    // The text is copied into a managed string, stopping at the first zero byte,
                    // before the finally returns the array to the pool; after Return another
                    // renter could overwrite it.
                    return new string((sbyte*)ptr);
                }
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }
    }
}
