namespace Dalrilor.Common.FFmpeg
{
    using System;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a FFMpeg <see cref="AVCodec"/>.
    /// </summary>
    public class AVCodec : IDisposable
    {
        /// <summary>
        /// A handle to <see cref="AVCodec"/>.
        /// </summary>
        private readonly AVCodecHandle handle;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVCodec"/> class.
        /// </summary>
        /// <param name="handle">
        /// The <see cref="AVCodecHandle"/> which owns this instance.
        /// </param>
        public AVCodec(AVCodecHandle handle)
        {
            // Dispose is forwarded to this handle, so the codec wrapper and any other wrapper
            // sharing the same handle stop being usable together.
            this.handle = handle;
        }

        /// <summary>
        /// Gets a pointer to the native FFMpeg <see cref="AVCodec"/> object.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVCodec* NativeObject => (global::FFmpeg.AutoGen.AVCodec*)this.handle.DangerousGetHandle();

        /// <summary>
        /// Gets the name of the codec.
        /// </summary>
        public unsafe string Name => new string((sbyte*)this.NativeObject->name);

        /// <summary>
        /// Gets the long name of the codec.
        /// </summary>
        public unsafe string LongName => new string((sbyte*)this.NativeObject->long_name);

        /// <summary>
        /// Gets the codec ID.
        /// </summary>
        public unsafe AVCodecID Id => this.NativeObject->id;

        /// <summary>
        /// Gets the capabilities of the codec.
        /// </summary>
        public unsafe AVCodecCapabilities Capabilities => (AVCodecCapabilities)this.NativeObject->capabilities;

        /// <summary>
        /// Gets a value indicating whether the codec is an encoder.
        /// </summary>
        public unsafe bool IsEncoder => global::FFmpeg.AutoGen.ffmpeg.av_codec_is_encoder(this.NativeObject) == 1;

        /// <summary>
        /// Gets a value indicating whether the codec is a decoder.
        /// </summary>
        public unsafe bool IsDecoder => global::FFmpeg.AutoGen.ffmpeg.av_codec_is_decoder(this.NativeObject) == 1;

        /// <inheritdoc />
        public void Dispose()
        {
            // The handle's release does nothing to the native codec, so this only marks the handle
            // closed.
            this.handle.Dispose();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Both native name strings are read again on every call; nothing is cached.
            return $"{this.LongName} ({this.Name})";
        }
    }
}
