using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Reads an MJPEG stream, an HTTP response of type <c>multipart/x-mixed-replace</c> in which
    /// every part is one JPEG image, and keeps the latest image in <see cref="Buffer"/>.
    /// </summary>
    internal class MjpegClient : IDisposable
    {
        /// <summary>
        /// The stream from which the parts are read.
        /// </summary>
        private readonly Stream stream;

        /// <summary>
        /// The line which starts every part: two dashes and the boundary.
        /// </summary>
        private readonly string delimiter;

        /// <summary>
        /// Stops the read loop when the client is disposed.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// The HTTP client and response that own the stream, if the client connected itself.
        /// </summary>
        private IDisposable httpClient;
        private IDisposable response;

        /// <summary>
        /// The buffer into which the next image is read; swapped with <see cref="Buffer"/> once
        /// the image is complete.
        /// </summary>
        private byte[] backBuffer = new byte[64 * 1024];

        /// <summary>
        /// Initializes a new instance of the <see cref="MjpegClient"/> class, and starts reading
        /// images from <paramref name="stream"/>.
        /// </summary>
        /// <param name="stream">
        /// The body of the MJPEG response.
        /// </param>
        /// <param name="boundary">
        /// The boundary named by the <c>Content-Type</c> of the response.
        /// </param>
        public MjpegClient(Stream stream, string boundary)
        {
            this.stream = new BufferedStream(stream ?? throw new ArgumentNullException(nameof(stream)));

            // Some servers already start the boundary parameter with the two dashes.
            boundary = boundary ?? throw new ArgumentNullException(nameof(boundary));
            this.delimiter = boundary.StartsWith("--") ? boundary : "--" + boundary;

            this.ReadTask = Task.Run(this.ReadLoop);
        }

        /// <summary>
        /// Occurs when a new image has been read into <see cref="Buffer"/>.
        /// </summary>
        public event EventHandler ScreenshotReceived;

        /// <summary>
        /// Gets the lock to hold (for reading) while <see cref="Buffer"/> and <see cref="Length"/>
        /// are used.
        /// </summary>
        public ReaderWriterLockSlim BufferLock { get; } = new ReaderWriterLockSlim();

        /// <summary>
        /// Gets the buffer which holds the latest JPEG image in its first <see cref="Length"/> bytes.
        /// </summary>
        public byte[] Buffer { get; private set; } = new byte[64 * 1024];

        /// <summary>
        /// Gets the length of the latest JPEG image; 0 until the first image has been read.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Gets a task which completes when the stream ends or the client is disposed.
        /// </summary>
        public Task ReadTask { get; }

        /// <summary>
        /// Requests the MJPEG stream at <paramref name="uri"/> and starts reading its images.
        /// </summary>
        /// <param name="uri">
        /// The address of the MJPEG stream.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the request.
        /// </param>
        /// <returns>
        /// A client which reads the images of the stream.
        /// </returns>
        public static async Task<MjpegClient> ConnectAsync(Uri uri, CancellationToken cancellationToken)
        {
            var httpClient = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

            try
            {
                var response = await httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                string boundary = null;
                foreach (var parameter in response.Content.Headers.ContentType?.Parameters ?? Array.Empty<System.Net.Http.Headers.NameValueHeaderValue>())
                {
                    if (string.Equals(parameter.Name, "boundary", StringComparison.OrdinalIgnoreCase))
                    {
                        boundary = parameter.Value?.Trim('"');
                    }
                }

                if (boundary == null)
                {
                    response.Dispose();
                    throw new InvalidDataException($"The response of {uri} is not a multipart stream.");
                }

                var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                return new MjpegClient(stream, boundary) { httpClient = httpClient, response = response };
            }
            catch
            {
                httpClient.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Stops reading and releases the stream.
        /// </summary>
        public void Dispose()
        {
            this.cancellation.Cancel();
            this.stream.Dispose();
            this.response?.Dispose();
            this.httpClient?.Dispose();
        }

        /// <summary>
        /// Reads parts until the stream ends: the delimiter line, the headers up to an empty line,
        /// then the image, which is <c>Content-Length</c> bytes long or, without that header,
        /// ends where the next delimiter begins.
        /// </summary>
        private void ReadLoop()
        {
            try
            {
                // Without a Content-Length, an image ends where the delimiter of the next part is
                // read, so that part starts with its headers.
                bool inPart = false;
                while (!this.cancellation.IsCancellationRequested)
                {
                    string line;
                    if (!inPart)
                    {
                        // The empty line after an image, and any preamble, come before the delimiter.
                        line = this.ReadLine();
                        if (line == null || line == this.delimiter + "--")
                        {
                            return;
                        }

                        if (line != this.delimiter)
                        {
                            continue;
                        }
                    }

                    int contentLength = -1;
                    while (!string.IsNullOrEmpty(line = this.ReadLine()))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), "Content-Length", StringComparison.OrdinalIgnoreCase))
                        {
                            contentLength = int.Parse(line.Substring(colon + 1).Trim());
                        }
                    }

                    bool more = true;
                    int length = contentLength >= 0 ? this.ReadImage(contentLength) : this.ReadImageToDelimiter(out more);
                    if (length < 0)
                    {
                        return;
                    }

                    this.BufferLock.EnterWriteLock();
                    try
                    {
                        (this.Buffer, this.backBuffer) = (this.backBuffer, this.Buffer);
                        this.Length = length;
                    }
                    finally
                    {
                        this.BufferLock.ExitWriteLock();
                    }

                    this.ScreenshotReceived?.Invoke(this, EventArgs.Empty);

                    if (!more)
                    {
                        return;
                    }

                    inPart = contentLength < 0;
                }
            }
            catch (Exception ex) when (this.cancellation.IsCancellationRequested && (ex is IOException || ex is ObjectDisposedException))
            {
                // The client was disposed while a read was pending.
            }
        }

        /// <summary>
        /// Reads an image of a known length into the back buffer.
        /// </summary>
        /// <returns>
        /// The length of the image, or -1 if the stream ended first.
        /// </returns>
        private int ReadImage(int length)
        {
            this.EnsureBackBuffer(length);

            int read = 0;
            while (read < length)
            {
                int count = this.stream.Read(this.backBuffer, read, length - read);
                if (count == 0)
                {
                    return -1;
                }

                read += count;
            }

            return length;
        }

        /// <summary>
        /// Reads an image into the back buffer up to the line break before the next delimiter,
        /// and consumes that delimiter line.
        /// </summary>
        /// <param name="more">
        /// <see langword="false"/> if the delimiter closes the stream.
        /// </param>
        /// <returns>
        /// The length of the image, or -1 if the stream ended first.
        /// </returns>
        private int ReadImageToDelimiter(out bool more)
        {
            byte[] end = Encoding.ASCII.GetBytes("\r\n" + this.delimiter);
            int length = 0;
            int value;

            while ((value = this.stream.ReadByte()) >= 0)
            {
                this.EnsureBackBuffer(length + 1);
                this.backBuffer[length++] = (byte)value;

                if (length >= end.Length && value == end[end.Length - 1] && this.backBuffer.AsSpan(length - end.Length, end.Length).SequenceEqual(end))
                {
                    // The rest of the delimiter line: its line break, or "--" at the end of the stream.
                    string rest = this.ReadLine();
                    more = rest != null && rest != "--";
                    return length - end.Length;
                }
            }

            more = false;
            return -1;
        }

        /// <summary>
        /// Grows the back buffer, keeping its content, to hold at least <paramref name="length"/> bytes.
        /// </summary>
        private void EnsureBackBuffer(int length)
        {
            if (this.backBuffer.Length < length)
            {
                var buffer = new byte[Math.Max(length, this.backBuffer.Length * 2)];
                System.Buffer.BlockCopy(this.backBuffer, 0, buffer, 0, this.backBuffer.Length);
                this.backBuffer = buffer;
            }
        }

        /// <summary>
        /// Reads one ASCII line, without its line break.
        /// </summary>
        /// <returns>
        /// The line, or <see langword="null"/> at the end of the stream.
        /// </returns>
        private string ReadLine()
        {
            var line = new StringBuilder();
            int value;

            while ((value = this.stream.ReadByte()) >= 0)
            {
                if (value == '\n')
                {
                    return line.ToString().TrimEnd('\r');
                }

                line.Append((char)value);
            }

            return line.Length > 0 ? line.ToString() : null;
        }
    }
}
