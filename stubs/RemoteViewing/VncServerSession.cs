// Stands in for the RemoteViewing library (RFB/VNC server), which NuGet does not serve here:
// the server side of one RFB connection (protocol 3.3, 3.7 and 3.8; security type None;
// raw encoding and the DesktopSize pseudo-encoding).
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using System.Threading;

namespace RemoteViewing.Vnc.Server
{
    /// <summary>
    /// Serves a framebuffer to one VNC client and raises its key and pointer events.
    /// </summary>
    /// <remarks>
    /// A reader thread takes the client's messages; an update thread answers each FramebufferUpdateRequest.
    /// An incremental request is answered once the requested area has changed, polling the source meanwhile.
    /// </remarks>
    public class VncServerSession
    {
        private const int DesktopSizeEncoding = -223;
        private const int PollInterval = 50;

        private readonly object requestLock = new object();
        private Stream stream;
        private VncPixelFormat clientFormat;
        private bool supportsDesktopSize;
        private int width;
        private int height;
        private UpdateRequest pending;
        private bool closed;

        /// <summary>The framebuffer bytes as the client has them (only the areas sent are kept up to date).</summary>
        private byte[] sent;
        private int sentStride;

        /// <summary>Raised on the reader thread for each key press or release.</summary>
        public event EventHandler<KeyChangedEventArgs> KeyChanged;

        /// <summary>Raised on the reader thread for each pointer event.</summary>
        public event EventHandler<PointerChangedEventArgs> PointerChanged;

        /// <summary>Raised once when the connection ends.</summary>
        public event EventHandler Closed;

        /// <summary>Gets or sets the screen to serve; set it before <see cref="Connect"/>.</summary>
        public IVncFramebufferSource FramebufferSource { get; set; }

        /// <summary>
        /// Starts serving a client on <paramref name="stream"/>; returns at once, the session runs on its own threads.
        /// </summary>
        public void Connect(Stream stream)
        {
            if (this.FramebufferSource == null)
            {
                throw new InvalidOperationException("Set the FramebufferSource first.");
            }

            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            new Thread(this.ReadMessages) { IsBackground = true, Name = "VNC session" }.Start();
        }

        /// <summary>
        /// Ends the connection.
        /// </summary>
        public void Close()
        {
            lock (this.requestLock)
            {
                if (this.closed)
                {
                    return;
                }

                this.closed = true;
                Monitor.PulseAll(this.requestLock);
            }

            this.stream?.Dispose();
            this.Closed?.Invoke(this, EventArgs.Empty);
        }

        private static ushort U16(byte[] b, int o) => BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(o));

        private static uint U32(byte[] b, int o) => BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(o));

        private static void PutRectangle(byte[] b, int o, VncRectangle r, int encoding)
        {
            BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(o), (ushort)r.X);
            BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(o + 2), (ushort)r.Y);
            BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(o + 4), (ushort)r.Width);
            BinaryPrimitives.WriteUInt16BigEndian(b.AsSpan(o + 6), (ushort)r.Height);
            BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(o + 8), encoding);
        }

        private void Read(byte[] b, int count)
        {
            this.stream.ReadExactly(b, 0, count);
        }

        private void Write(byte[] b)
        {
            this.stream.Write(b, 0, b.Length);
            this.stream.Flush();
        }

        private void Handshake()
        {
            var b = new byte[12];
            this.Write(Encoding.ASCII.GetBytes("RFB 003.008\n"));
            this.Read(b, 12);
            string version = Encoding.ASCII.GetString(b);
            if (!version.StartsWith("RFB 003.", StringComparison.Ordinal) || !int.TryParse(version.AsSpan(8, 3), out int minor) || minor < 3)
            {
                throw new InvalidDataException($"Unsupported RFB version '{version.TrimEnd()}'.");
            }

            // This stub offers only security type None and never asks the client for a password,
            // unlike RemoteViewing, whose server session can also run VNC password authentication
            // and raise an event for the password the client gives.
            if (minor >= 7)
            {
                // One security type offered: None (1).
                this.Write(new byte[] { 1, 1 });
                this.Read(b, 1);
                if (b[0] != 1)
                {
                    throw new InvalidDataException($"The client chose security type {b[0]}, not None.");
                }

                if (minor >= 8)
                {
                    this.Write(new byte[4]); // SecurityResult: OK
                }
            }
            else
            {
                this.Write(new byte[] { 0, 0, 0, 1 }); // 3.3: the server names the security type, None.
            }

            this.Read(b, 1); // ClientInit; the shared flag is not needed, a session serves one client.

            var framebuffer = this.FramebufferSource.Capture();
            this.width = framebuffer.Width;
            this.height = framebuffer.Height;
            this.clientFormat = framebuffer.PixelFormat;
            var name = Encoding.UTF8.GetBytes(framebuffer.Name);
            var init = new byte[24 + name.Length];
            BinaryPrimitives.WriteUInt16BigEndian(init.AsSpan(0), (ushort)this.width);
            BinaryPrimitives.WriteUInt16BigEndian(init.AsSpan(2), (ushort)this.height);
            this.clientFormat.Encode(init, 4);
            BinaryPrimitives.WriteUInt32BigEndian(init.AsSpan(20), (uint)name.Length);
            name.CopyTo(init, 24);
            this.Write(init);
        }

        private void ReadMessages()
        {
            try
            {
                this.Handshake();
                new Thread(this.SendUpdates) { IsBackground = true, Name = "VNC updates" }.Start();

                var b = new byte[4096];
                while (true)
                {
                    this.Read(b, 1);
                    switch (b[0])
                    {
                        case 0: // SetPixelFormat
                            this.Read(b, 19);
                            this.clientFormat = VncPixelFormat.Decode(b, 3);
                            break;

                        case 2: // SetEncodings
                            this.Read(b, 3);
                            int count = U16(b, 1);
                            var encodings = new byte[count * 4];
                            this.Read(encodings, encodings.Length);
                            bool desktopSize = false;
                            for (int i = 0; i < count; i++)
                            {
                                desktopSize |= (int)U32(encodings, i * 4) == DesktopSizeEncoding;
                            }

                            this.supportsDesktopSize = desktopSize;
                            break;

                        case 3: // FramebufferUpdateRequest
                            this.Read(b, 9);
                            this.Request(b[0] != 0, new VncRectangle(U16(b, 1), U16(b, 3), U16(b, 5), U16(b, 7)));
                            break;

                        case 4: // KeyEvent
                            this.Read(b, 7);
                            this.KeyChanged?.Invoke(this, new KeyChangedEventArgs((KeySym)U32(b, 3), b[0] != 0));
                            break;

                        case 5: // PointerEvent
                            this.Read(b, 5);
                            this.PointerChanged?.Invoke(this, new PointerChangedEventArgs(U16(b, 1), U16(b, 3), b[0]));
                            break;

                        // The clipboard text is read off the stream only to keep the message
                        // stream in step and then dropped, so no event reports it, unlike
                        // RemoteViewing, which raises an event carrying the client's clipboard
                        // text.
                        case 6: // ClientCutText: read and dropped.
                            this.Read(b, 7);
                            for (long left = U32(b, 3); left > 0; left -= Math.Min(left, b.Length))
                            {
                                this.Read(b, (int)Math.Min(left, b.Length));
                            }

                            break;

                        default:
                            throw new InvalidDataException($"Unknown client message type {b[0]}.");
                    }
                }
            }
            catch (Exception)
            {
                // The client went away or broke the protocol: the session ends.
                this.Close();
            }
        }

        private void Request(bool incremental, VncRectangle area)
        {
            lock (this.requestLock)
            {
                if (this.pending != null)
                {
                    // Requests not yet answered merge into one covering all of them.
                    int x = Math.Min(area.X, this.pending.Area.X), y = Math.Min(area.Y, this.pending.Area.Y);
                    int right = Math.Max(area.X + area.Width, this.pending.Area.X + this.pending.Area.Width);
                    int bottom = Math.Max(area.Y + area.Height, this.pending.Area.Y + this.pending.Area.Height);
                    incremental &= this.pending.Incremental;
                    area = new VncRectangle(x, y, right - x, bottom - y);
                }

                this.pending = new UpdateRequest { Incremental = incremental, Area = area };
                Monitor.PulseAll(this.requestLock);
            }
        }

        private void SendUpdates()
        {
            try
            {
                while (true)
                {
                    UpdateRequest request;
                    lock (this.requestLock)
                    {
                        while (!this.closed && this.pending == null)
                        {
                            Monitor.Wait(this.requestLock);
                        }

                        if (this.closed)
                        {
                            return;
                        }

                        request = this.pending;
                    }

                    bool answered = this.SendUpdate(request);
                    lock (this.requestLock)
                    {
                        if (answered && this.pending == request)
                        {
                            this.pending = null;
                        }
                        else if (!answered && !this.closed && this.pending == request)
                        {
                            Monitor.Wait(this.requestLock, PollInterval);
                        }
                    }
                }
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Sends a FramebufferUpdate for the request; returns <c>false</c> when an incremental request has nothing new.
        /// </summary>
        private bool SendUpdate(UpdateRequest request)
        {
            var framebuffer = this.FramebufferSource.Capture();
            var format = this.clientFormat;
            byte[] message;

            lock (framebuffer.SyncRoot)
            {
                if ((framebuffer.Width != this.width || framebuffer.Height != this.height) && this.supportsDesktopSize)
                {
                    this.width = framebuffer.Width;
                    this.height = framebuffer.Height;
                    this.sent = null;
                    message = new byte[16];
                    message[3] = 1;
                    PutRectangle(message, 4, new VncRectangle(0, 0, this.width, this.height), DesktopSizeEncoding);
                    this.Write(message);
                    return true;
                }

                // Without DesktopSize the client keeps the size it was told at ServerInit.
                var buffer = framebuffer.GetBuffer();
                int bpp = framebuffer.PixelFormat.BytesPerPixel;
                var area = request.Area.Intersect(new VncRectangle(0, 0, Math.Min(framebuffer.Width, this.width), Math.Min(framebuffer.Height, this.height)));
                if (this.sent == null || this.sent.Length != buffer.Length || this.sentStride != framebuffer.Stride)
                {
                    this.sent = new byte[buffer.Length];
                    this.sentStride = framebuffer.Stride;
                }

                if (request.Incremental && !area.IsEmpty)
                {
                    // Only the band of rows that changed since they were last sent.
                    int top = area.Y, bottom = area.Y + area.Height, offset = area.X * bpp, length = area.Width * bpp;
                    while (top < bottom && this.RowSent(buffer, (top * framebuffer.Stride) + offset, length))
                    {
                        top++;
                    }

                    while (bottom > top && this.RowSent(buffer, ((bottom - 1) * framebuffer.Stride) + offset, length))
                    {
                        bottom--;
                    }

                    area = new VncRectangle(area.X, top, area.Width, bottom - top);
                }

                if (area.IsEmpty)
                {
                    if (request.Incremental)
                    {
                        return false;
                    }

                    message = new byte[4]; // an update of no rectangles
                }
                else
                {
                    message = new byte[16 + (area.Width * area.Height * format.BytesPerPixel)];
                    message[3] = 1;
                    PutRectangle(message, 4, area, 0); // raw encoding
                    VncPixelFormat.Copy(buffer, framebuffer.Stride, framebuffer.PixelFormat, area, message, 16, area.Width * format.BytesPerPixel, format);
                    for (int row = area.Y; row < area.Y + area.Height; row++)
                    {
                        Buffer.BlockCopy(buffer, (row * framebuffer.Stride) + (area.X * bpp), this.sent, (row * framebuffer.Stride) + (area.X * bpp), area.Width * bpp);
                    }
                }
            }

            this.Write(message);
            return true;
        }

        private bool RowSent(byte[] buffer, int offset, int length)
        {
            return buffer.AsSpan(offset, length).SequenceEqual(this.sent.AsSpan(offset, length));
        }

        private sealed class UpdateRequest
        {
            public bool Incremental;
            public VncRectangle Area;
        }
    }
}
