// Stands in for the RemoteViewing library (RFB/VNC server), which NuGet does not serve here:
// the framebuffer, its source, rectangles and pixel formats with their conversion.
using System;
using System.Buffers.Binary;

namespace RemoteViewing.Vnc
{
    /// <summary>
    /// Answer to a desktop resize request (status codes of the RFB ExtendedDesktopSize extension).
    /// </summary>
    public enum ExtendedDesktopSizeStatus
    {
        Success = 0,
        Prohibited = 1,
        OutOfResources = 2,
        InvalidLayout = 3,
    }

    /// <summary>
    /// Gives a VNC server the screen to show.
    /// </summary>
    public interface IVncFramebufferSource
    {
        /// <summary>Gets a value indicating whether the client may resize the desktop.</summary>
        bool SupportsResizing { get; }

        /// <summary>Returns the current screen.</summary>
        VncFramebuffer Capture();

        /// <summary>Asks to resize the desktop.</summary>
        ExtendedDesktopSizeStatus SetDesktopSize(int width, int height);
    }

    /// <summary>
    /// A rectangle in pixels.
    /// </summary>
    public struct VncRectangle
    {
        public VncRectangle(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public int X { get; }

        public int Y { get; }

        public int Width { get; }

        public int Height { get; }

        internal bool IsEmpty => this.Width <= 0 || this.Height <= 0;

        internal VncRectangle Intersect(VncRectangle other)
        {
            int x = Math.Max(this.X, other.X), y = Math.Max(this.Y, other.Y);
            int right = Math.Min(this.X + this.Width, other.X + other.Width);
            int bottom = Math.Min(this.Y + this.Height, other.Y + other.Height);
            return new VncRectangle(x, y, Math.Max(0, right - x), Math.Max(0, bottom - y));
        }
    }

    /// <summary>
    /// A true-colour RFB pixel format.
    /// </summary>
    public class VncPixelFormat
    {
        /// <summary>
        /// Initializes a new instance: 32 bits a pixel, depth 24, little-endian, red at bit 16, green at 8, blue at 0
        /// (bytes B, G, R, X in memory).
        /// </summary>
        public VncPixelFormat()
            : this(32, 24, true, 255, 16, 255, 8, 255, 0)
        {
        }

        internal VncPixelFormat(int bitsPerPixel, int depth, bool littleEndian, int redMax, int redShift, int greenMax, int greenShift, int blueMax, int blueShift)
        {
            this.BitsPerPixel = bitsPerPixel;
            this.Depth = depth;
            this.IsLittleEndian = littleEndian;
            this.RedMax = redMax;
            this.RedShift = redShift;
            this.GreenMax = greenMax;
            this.GreenShift = greenShift;
            this.BlueMax = blueMax;
            this.BlueShift = blueShift;
        }

        /// <summary>Gets the 32-bit format (bytes B, G, R, X in memory).</summary>
        public static VncPixelFormat RGB32 { get; } = new VncPixelFormat();

        internal int BitsPerPixel { get; }

        internal int BytesPerPixel => this.BitsPerPixel / 8;

        internal int Depth { get; }

        internal bool IsLittleEndian { get; }

        internal int RedMax { get; }

        internal int RedShift { get; }

        internal int GreenMax { get; }

        internal int GreenShift { get; }

        internal int BlueMax { get; }

        internal int BlueShift { get; }

        /// <summary>
        /// Copies a rectangle of pixels from one buffer to another, converting between the formats.
        /// </summary>
        public static void Copy(
            byte[] source, int sourceWidth, int sourceStride, VncPixelFormat sourceFormat, VncRectangle sourceRectangle,
            byte[] target, int targetWidth, int targetStride, VncPixelFormat targetFormat, int targetX, int targetY)
        {
            Copy(source, sourceStride, sourceFormat, sourceRectangle, target, (targetY * targetStride) + (targetX * targetFormat.BytesPerPixel), targetStride, targetFormat);
        }

        /// <summary>
        /// Copies a rectangle of pixels to <paramref name="target"/> from byte <paramref name="targetOffset"/> on.
        /// </summary>
        internal static void Copy(
            byte[] source, int sourceStride, VncPixelFormat sourceFormat, VncRectangle sourceRectangle,
            byte[] target, int targetOffset, int targetStride, VncPixelFormat targetFormat)
        {
            int sbpp = sourceFormat.BytesPerPixel, tbpp = targetFormat.BytesPerPixel;
            bool same = sourceFormat.SameAs(targetFormat);

            for (int row = 0; row < sourceRectangle.Height; row++)
            {
                int s = ((sourceRectangle.Y + row) * sourceStride) + (sourceRectangle.X * sbpp);
                int t = targetOffset + (row * targetStride);

                if (same)
                {
                    Buffer.BlockCopy(source, s, target, t, sourceRectangle.Width * sbpp);
                    continue;
                }

                for (int col = 0; col < sourceRectangle.Width; col++, s += sbpp, t += tbpp)
                {
                    uint pixel = sourceFormat.Read(source, s);
                    uint red = Scale((pixel >> sourceFormat.RedShift) & (uint)sourceFormat.RedMax, sourceFormat.RedMax, targetFormat.RedMax);
                    uint green = Scale((pixel >> sourceFormat.GreenShift) & (uint)sourceFormat.GreenMax, sourceFormat.GreenMax, targetFormat.GreenMax);
                    uint blue = Scale((pixel >> sourceFormat.BlueShift) & (uint)sourceFormat.BlueMax, sourceFormat.BlueMax, targetFormat.BlueMax);
                    targetFormat.Write(target, t, (red << targetFormat.RedShift) | (green << targetFormat.GreenShift) | (blue << targetFormat.BlueShift));
                }
            }
        }

        /// <summary>
        /// Reads the 16-byte PIXEL_FORMAT structure of the RFB protocol.
        /// </summary>
        internal static VncPixelFormat Decode(byte[] b, int o)
        {
            if (b[o + 3] == 0)
            {
                throw new NotSupportedException("Colour-map pixel formats are not supported.");
            }

            if (b[o] != 8 && b[o] != 16 && b[o] != 32)
            {
                throw new NotSupportedException($"{b[o]} bits per pixel are not supported.");
            }

            return new VncPixelFormat(
                b[o], b[o + 1], b[o + 2] == 0,
                BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(o + 4)), b[o + 10],
                BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(o + 6)), b[o + 11],
                BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(o + 8)), b[o + 12]);
        }

        /// <summary>
        /// Writes the 16-byte PIXEL_FORMAT structure of the RFB protocol.
        /// </summary>
        internal void Encode(byte[] b, int o)
        {
            b[o] = (byte)this.BitsPerPixel;
            b[o + 1] = (byte)this.Depth;
            b[o + 2] = (byte)(this.IsLittleEndian ? 0 : 1);
            b[o + 3] = 1;
            BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(o + 4), (ushort)this.RedMax);
            BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(o + 6), (ushort)this.GreenMax);
            BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(o + 8), (ushort)this.BlueMax);
            b[o + 10] = (byte)this.RedShift;
            b[o + 11] = (byte)this.GreenShift;
            b[o + 12] = (byte)this.BlueShift;
            b[o + 13] = b[o + 14] = b[o + 15] = 0;
        }

        internal bool SameAs(VncPixelFormat other)
        {
            return this.BitsPerPixel == other.BitsPerPixel && (this.IsLittleEndian == other.IsLittleEndian || this.BitsPerPixel == 8)
                && this.RedMax == other.RedMax && this.RedShift == other.RedShift
                && this.GreenMax == other.GreenMax && this.GreenShift == other.GreenShift
                && this.BlueMax == other.BlueMax && this.BlueShift == other.BlueShift;
        }

        private static uint Scale(uint value, int fromMax, int toMax)
        {
            return fromMax == toMax ? value : fromMax == 0 ? 0 : (uint)(((value * toMax) + (fromMax / 2)) / fromMax);
        }

        private uint Read(byte[] b, int o)
        {
            switch (this.BytesPerPixel)
            {
                case 1: return b[o];
                case 2: return this.IsLittleEndian ? BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(o)) : BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(o));
                default: return this.IsLittleEndian ? BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(o)) : BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(o));
            }
        }

        private void Write(byte[] b, int o, uint pixel)
        {
            switch (this.BytesPerPixel)
            {
                case 1: b[o] = (byte)pixel; break;
                case 2:
                    if (this.IsLittleEndian)
                    {
                        BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(o), (ushort)pixel);
                    }
                    else
                    {
                        BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(o), (ushort)pixel);
                    }

                    break;
                default:
                    if (this.IsLittleEndian)
                    {
                        BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(o), pixel);
                    }
                    else
                    {
                        BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(o), pixel);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// The pixels of a screen, in one pixel format, rows one after another.
    /// </summary>
    public class VncFramebuffer
    {
        private readonly byte[] buffer;

        public VncFramebuffer(string name, int width, int height, VncPixelFormat pixelFormat)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.PixelFormat = pixelFormat ?? throw new ArgumentNullException(nameof(pixelFormat));
            this.Width = width;
            this.Height = height;
            this.Stride = width * pixelFormat.BytesPerPixel;
            this.buffer = new byte[this.Stride * height];
        }

        /// <summary>Gets the desktop name the server announces.</summary>
        public string Name { get; }

        public int Width { get; }

        public int Height { get; }

        public VncPixelFormat PixelFormat { get; }

        /// <summary>Gets the number of bytes of one row.</summary>
        public int Stride { get; }

        /// <summary>Gets the object to lock while the pixels are written or read.</summary>
        public object SyncRoot { get; } = new object();

        /// <summary>Returns the pixel buffer itself (not a copy).</summary>
        public byte[] GetBuffer()
        {
            return this.buffer;
        }
    }
}
