using Org.BouncyCastle.Crypto.Tls;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed.Syslog
{
    /// <summary>
    /// Exposes a client that can obtain the Syslog stream from a device.
    /// </summary>
    public class SyslogClient : IDeviceLogClient, IDisposable
    {
        /// <summary>
        /// Service name requested from the muxer to open the syslog stream.
        /// </summary>
        public const string ServiceName = "com.apple.syslog_relay";

        private readonly Stream stream;
        /// <summary>
        /// Reads are made in chunks of up to 4096 bytes. A message can span several chunks and is
        /// built up in currentMessage.
        /// </summary>
        private readonly byte[] buffer = new byte[4096];
        /// <summary>
        /// Holds a partial message between reads until its terminating 0x00 byte arrives.
        /// </summary>
        private readonly StringBuilder currentMessage = new StringBuilder();

        private bool disposed;

        public SyslogClient(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>
        /// The task that reads messages from the device in the background.
        /// </summary>
        private Task capturingTask;

        private readonly CancellationTokenSource capturingTaskCts = new CancellationTokenSource();

        /// <inheritdoc/>            
        public event EventHandler<string> MessageReceived;

        /// <summary>
        /// Creates a new <see cref="SyslogClient"/>.
        /// </summary>
        /// <param name="muxer">The <see cref="IMuxerDeviceClient"/> that is connected to the device.</param>
        /// <param name="device">The device to connect to.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns></returns>
        public static async Task<SyslogClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            Stream stream = await muxer.Connect(
                device,
                SyslogClient.ServiceName,
                true,
                cancellationToken).ConfigureAwait(false);

            return new SyslogClient(stream);
        }

        /// <summary>
        /// Starts capturing syslogs asynchronously from the device in the background.
        /// </summary>
        public Task StartCapturing(bool waitForFirstMessage, CancellationToken cancellationToken = default)
        {
            // Set after the first read returns, so callers can wait until the log stream is
            // flowing.
            var firstMessageReceived = new Dalrilor.Common.IO.AsyncManualResetEvent();

            this.capturingTask = Task.Run(async () =>
            {
                // The loop ends when a read throws or returns null because the stream was closed.
                // After Dispose, the next read throws ObjectDisposedException, and that ends the loop.
                while (true)
                {
                    var messages = await this.ReadRawMessage(this.capturingTaskCts.Token).ConfigureAwait(false);

                    if (!firstMessageReceived.IsSet)
                    {
                        firstMessageReceived.Set();
                    }

                    if (messages == null)
                    {
                        break;
                    }
                }
            });

            if (waitForFirstMessage)
            {
                return firstMessageReceived.WaitAsync(cancellationToken);
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Reads a response from the device and then raises the <see cref="MessageReceived"/> event.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that allows the read operation to be cancelled.</param>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="SyslogClient"/> has been disposed.
        /// </exception>
        public async Task<List<Dalrilor.Devices.iOS.SyslogMessage>> ReadMessage(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            Collection<string> messages = await this.ReadRawMessage(cancellationToken).ConfigureAwait(false);

            // Null means the device closed the stream without leaving any pending text.
            if (messages == null)
            {
                return null;
            }

            return messages.Select(m => Dalrilor.Devices.iOS.SyslogMessageParser.Parse(m)).ToList();
        }

        /// <summary>
        /// Reads a response from the device and then raises the <see cref="MessageReceived"/> event.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that allows the read operation to be cancelled.</param>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="SyslogClient"/> has been disposed.
        /// </exception>
        public async Task<Collection<string>> ReadRawMessage(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            var values = new Collection<string>();

            // Keeps reading until at least one complete message is found, the stream closes, or
            // cancellation is requested.
            while (values.Count == 0 && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var length = await this.stream.ReadAsync(this.buffer, 0, this.buffer.Length, cancellationToken).ConfigureAwait(false);

                    // False means a zero-length read, which signals the stream has been closed.
                    if (!this.DrainBuffer(this.buffer, length, values))
                    {
                        break;
                    }
                }
                catch (TlsException)
                {
                    // An exception is raised if the connection is closed between .NET and
                    // the device, rather than between the device and .NET.
                    // For instance, when the TLS layer sends a FIN/RESET while .ReadAsync is busy, that operation
                    // raises an exception. It's the responsibility of the calling code to determine the cause of the
                    // error message.
                }
                catch (TaskCanceledException)
                {
                    // ReadAsync might raise a TaskCanceledException, which does not contain a
                    // CancellationToken.
                }
            }

            // At this point, we have received one or more log messages, and possibly another
            // partial log message which is kept until the next time a message is read.
            foreach (var line in values)
            {
                this.MessageReceived?.Invoke(this, line);
            };

            // If no messages were read, the endpoint has been closed by the device.
            return values.Count > 0 ? values : null;
        }

        public virtual void Dispose()
        {
            if (this.capturingTask != null)
            {
                // Cancels the background capture loop before the stream it reads from is disposed.
                this.capturingTaskCts.Cancel();
                this.capturingTask = null;
            }

            this.stream.Dispose();
            this.disposed = true;
        }

        /// <summary>
        /// Checks whether the current <see cref="SyslogClient"/> has been disposed.
        /// </summary>
        /// <exception cref = "ObjectDisposedException">
        /// The <see cref="SyslogClient"/> has been disposed.
        /// </exception>
        protected void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SyslogClient");
            }
        }

        /// <summary>
        /// Drains <paramref name="length"/> of the buffer <paramref name="buffer"/> to a <see cref="Collection{T}"/>
        /// of <see cref="string"/>.
        /// </summary>
        /// <param name="buffer">The buffer to read from.</param>
        /// <param name="length">The number of bytes in <paramref name="buffer"/> to read.</param>
        /// <param name="target">The target to write to.</param>
        /// <returns><see langword="false"/> if the connection has been closed; otherwise, <see langword="true"/>.</returns>
        private bool DrainBuffer(byte[] buffer, int length, Collection<string> target)
        {
            // Only the bytes actually read are examined. Each 0x00 byte ends one message.
            Span<byte> fullBuffer = buffer.AsSpan(0, length);

            while (true)
            {
                // Find the first 0x00 byte. This indicates the end of the syslog message
                int index = fullBuffer.IndexOf((byte)0x00);

                if (index == -1)
                {
                    // Append the entire buffer to the current message.
                    this.currentMessage.Append(Encoding.UTF8.GetString(fullBuffer));

                    // A zero-length read flushes any pending partial text as a final message.
                    if (length == 0)
                    {
                        // if the returned messages was empty, the connection has been closed.
                        if (this.currentMessage.Length > 0)
                        {
                            target.Add(this.currentMessage.ToString());
                            this.currentMessage.Clear();
                        }

                        return false;
                    }

                    // If we find an empty array of messages, we try again.
                    return true;
                }

                // Append the current buffer up to the end of the message to
                // our syslog message
                this.currentMessage.Append(Encoding.UTF8.GetString(fullBuffer.Slice(0, index)));
                target.Add(this.currentMessage.ToString());
                this.currentMessage.Clear();

                // Skips the terminator. Consecutive 0x00 bytes yield empty messages.
                fullBuffer = fullBuffer.Slice(index + 1);
            }
        }
    }
}
