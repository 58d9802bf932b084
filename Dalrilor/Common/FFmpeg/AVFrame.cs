namespace Dalrilor.Common.FFmpeg
{
    using System;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a FFMpeg <see cref="AVFrame"/>.
    /// </summary>
    public class AVFrame : IDisposable
    {
        /// <summary>A safe handle which owns this instance.</summary>
        private readonly AVFrameHandle handle;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVFrame"/> class.
        /// </summary>
        /// <param name="handle">
        /// A safe handle which owns this instance.
        /// </param>
        public AVFrame(AVFrameHandle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException(nameof(handle));
            }

            // The frame shares this handle; disposing either the frame or the handle ends both.
            this.handle = handle;
        }

        /// <summary>
        /// Gets the safe handle which owns the memory for this AVFrame.
        /// </summary>
        public AVFrameHandle Handle => this.handle;

        /// <summary>
        /// Gets a pointer to the native FFMpeg <see cref="AVFrame"/> object.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVFrame* NativeObject => (global::FFmpeg.AutoGen.AVFrame*)this.handle.DangerousGetHandle();

        /// <summary>
        /// Gets or sets the format of the frame.
        /// </summary>
        public unsafe AVPixelFormat Format
        {
            // The native format is a plain int shared by audio and video frames; this cast fits
            // only video frames, since for audio the same int holds a sample format.
            get => (AVPixelFormat)this.NativeObject->format;
            set => this.NativeObject->format = (int)value;
        }

        /// <summary>
        /// Gets the picture type of the frame.
        /// </summary>
        public unsafe AVPictureType PictureType
        {
            get => this.NativeObject->pict_type;
        }

        /// <summary>
        /// Gets or sets the pointer to the picture/channel planes.
        /// </summary>
        public unsafe byte_ptrArray8 Data
        {
            // byte_ptrArray8 is a struct, so the getter returns a copy of the eight pointers.
            // Changing an element of the copy does not change the frame; assign it back through
            // the setter. The pointers themselves still address the frame's own plane memory.
            get => this.NativeObject->data;
            set => this.NativeObject->data = value;
        }

        /// <summary>
        /// Gets or sets the size, in bytes, of each picture/channel plane.
        /// </summary>
        public unsafe int_array8 LineSize
        {
            // A line size can be larger than width times bytes per pixel because of padding, e.g.
            // width 1000 at one byte per pixel with a line size of 1024, so step through rows by
            // line size, not by width.
            get => this.NativeObject->linesize;
            set => this.NativeObject->linesize = value;
        }

        /// <summary>
        /// Gets or sets the height of the frame.
        /// </summary>
        public unsafe int Height
        {
            get => this.NativeObject->height;
            set => this.NativeObject->height = value;
        }

        /// <summary>
        /// Gets or sets the width of the frame.
        /// </summary>
        public unsafe int Width
        {
            get => this.NativeObject->width;
            set => this.NativeObject->width = value;
        }

        /// <summary>
        /// Gets or sets the presentation timestamp in time_base units.
        /// </summary>
        public unsafe long PresentationTimestamp
        {
            // Example: with a time base of 1/90000, a timestamp of 180000 is 2 seconds.
            get => this.NativeObject->pts;
            set => this.NativeObject->pts = value;
        }

        /// <summary>
        /// Disposes of the <see cref="AVFrame"/>.
        /// </summary>
        public void Dispose()
        {
            // Any pointer obtained from NativeObject must not be used after this call.
            this.handle.Dispose();
        }
    }
}
