namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Collections.Generic;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a FFMpeg <see cref="AVStream"/>.
    /// </summary>
    public class AVStream : IDisposable
    {
        /// <summary>
        /// A <see cref="AVStreamHandle"/> which provides ownership of the pointer to the native <see cref="AVStream"/>.
        /// </summary>
        private AVStreamHandle handle;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVStream"/> class.
        /// </summary>
        /// <param name="handle">
        /// A <see cref="AVStreamHandle"/> which provides ownership of the pointer to the native <see cref="AVStream"/>.
        /// </param>
        public AVStream(AVStreamHandle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException(nameof(handle));
            }

            // AVStreamHandle frees nothing, so the native stream lives and dies with whatever owns
            // it, such as its format context.
            this.handle = handle;
        }

        /// <summary>
        /// Gets a pointer to the native FFMpeg <see cref="AVStream"/> object.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVStream* NativeObject => (global::FFmpeg.AutoGen.AVStream*)this.handle.DangerousGetHandle();

        /// <summary>
        /// Gets the associated codec context of this AVStream.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVCodecContext CodecContext
        {
            get
            {
                // FFmpeg 7 keeps no codec context on a stream: fill one from its codec parameters.
                // The copy keeps the extradata that the parameters put in the context.
                var context = ffmpeg.avcodec_alloc_context3(null);
                ffmpeg.avcodec_parameters_to_context(context, this.NativeObject->codecpar);
                var value = *context;
                ffmpeg.av_free(context);
                return value;
            }
        }

        /// <summary>
        /// Gets the index of this AV stream.
        /// </summary>
        public unsafe int Index => this.NativeObject->index;

        /// <summary>
        /// Gets the time base of this AVStream.
        /// </summary>
        public unsafe AVRational TimeBase => this.NativeObject->time_base;

        /// <summary>
        /// Gets the metadata of this AVStream.
        /// </summary>
        public unsafe IReadOnlyDictionary<string, string> Metadata
        {
            get
            {
                // With no metadata the result is null, not an empty dictionary, so callers must
                // check for null.
                if (this.NativeObject->metadata == null)
                {
                    return null;
                }

                // The conversion runs again on every access to this property.
                return AVDictionaryHelpers.ToReadOnlyDictionary(this.NativeObject->metadata);
            }
        }

        /// <summary>
        /// Disposes of this AVStream instance.
        /// </summary>
        public void Dispose()
        {
            // Only marks the handle closed; the native stream is not freed here.
            this.handle.Dispose();
        }
    }
}
