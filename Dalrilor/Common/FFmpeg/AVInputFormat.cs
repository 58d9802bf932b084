namespace Dalrilor.Common.FFmpeg
{
    using System;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a FFMpeg <see cref="AVInputFormat"/>.
    /// </summary>
    public class AVInputFormat
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AVInputFormat"/> class.
        /// </summary>
        /// <param name="nativeObject">
        /// A pointer to the native FFMpeg <see cref="AVInputFormat"/> represented by this object.
        /// </param>
        public unsafe AVInputFormat(global::FFmpeg.AutoGen.AVInputFormat* nativeObject)
        {
            // Null is rejected here so Name and LongName can dereference without checks; the
            // format is not owned or freed by this class.
            if (nativeObject == null)
            {
                throw new ArgumentNullException(nameof(nativeObject));
            }

            this.NativeObject = nativeObject;
        }

        /// <summary>
        /// Gets a pointer to the native FFMpeg <see cref="AVInputFormat"/> object.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVInputFormat* NativeObject { get; }

        /// <summary>
        /// Gets the name of this input format.
        /// </summary>
        public unsafe string Name => new string((sbyte*)this.NativeObject->name);

        /// <summary>
        /// Gets the long name of this input format.
        /// </summary>
        public unsafe string LongName => new string((sbyte*)this.NativeObject->long_name);

        /// <inheritdoc />
        public override string ToString()
        {
            // Uses the long name, unlike AVCodecDescriptor.ToString, which uses the short name.
            return this.LongName;
        }
    }
}
