namespace Dalrilor.Common.FFmpeg
{
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a FFMpeg <see cref="global::FFmpeg.AutoGen.AVCodecDescriptor"/>.
    /// </summary>
    public class AVCodecDescriptor
    {
        /// <summary>
        /// A pointer to the native FFMpeg <see cref="global::FFmpeg.AutoGen.AVCodecDescriptor"/> structure.
        /// </summary>
        private readonly unsafe global::FFmpeg.AutoGen.AVCodecDescriptor* native;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVCodecDescriptor"/> class.
        /// </summary>
        /// <param name="native">
        /// A pointer to the native FFMpeg <see cref="global::FFmpeg.AutoGen.AVCodecDescriptor"/> structure.
        /// </param>
        public unsafe AVCodecDescriptor(global::FFmpeg.AutoGen.AVCodecDescriptor* native)
        {
            // The pointer is neither null-checked nor owned, and this class has no Dispose, so the
            // descriptor must stay valid for as long as the wrapper is used.
            this.native = native;
        }

        /// <summary>
        /// Gets the codec ID.
        /// </summary>
        public unsafe AVCodecID Id => this.native->id;

        /// <summary>
        /// Gets the long name of the codec.
        /// </summary>
        public unsafe string LongName => new string((sbyte*)this.native->long_name);

        /// <summary>
        /// Gets the short name of the codec.
        /// </summary>
        public unsafe string Name => new string((sbyte*)this.native->name);

        /// <summary>
        /// Get the codec properties.
        /// </summary>
        public unsafe AVCodecProps Props => (AVCodecProps)this.native->props;

        /// <summary>
        /// Gets the type of this codec.
        /// </summary>
        public unsafe AVMediaType Type => this.native->type;

        /// <inheritdoc />
        public override string ToString()
        {
            // Only the short name is used, unlike AVCodec.ToString, which includes the long name.
            return this.Name;
        }
    }
}
