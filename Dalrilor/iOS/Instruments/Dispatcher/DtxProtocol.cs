using Claunia.PropertyList;
using Kaponata.iOS;
using Microsoft;
using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Dtx;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Dispatcher
{
    /// <summary>
    /// Wraps the DTX reader and writer, and serializes reads and writes separately so that one read
    /// and one write can run at the same time.
    /// </summary>
    public class DtxProtocol : IDisposableObservable
    {
        /// <summary>
        /// The logger that is used to log messages.
        /// </summary>
        private readonly ILogger<DtxProtocol> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DtxProtocol"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream that is used to read data received from the device, and to write data
        /// to the device.
        /// </param>
        /// <param name="iosVersion">
        /// The iOS version of the target device.
        /// </param>
        /// <param name="xcodeVersion">
        /// The Xcode version of this computer.
        /// </param>
        /// <param name="logger">
        /// The logger to use to log messages.
        /// </param>
        public DtxProtocol(Stream stream, AppleVersion iosVersion, AppleVersion xcodeVersion, ILogger<DtxProtocol> logger)
            : this(stream, stream, iosVersion, xcodeVersion, logger)
        {
        }

        /// <summary>
        /// The semaphore that is used for synchronizing read operations.
        /// </summary>
        private readonly SemaphoreSlim readLock = new(1);

        /// <summary>
        /// The semahpore that is used for synchronizing send operations.
        /// </summary>
        private readonly SemaphoreSlim sendLock = new(1);

        /// <summary>
        /// Initializes a new instance of the <see cref="DtxProtocol"/> class.
        /// </summary>
        /// <param name="input">
        /// The stream that is used to read data received from the device.
        /// </param>
        /// <param name="output">
        /// The stream that is used to write data to the device.
        /// </param>
        /// <param name="iosVersion">
        /// The iOS version of the target device.
        /// </param>
        /// <param name="xcodeVersion">
        /// The Xcode version of this computer.
        /// </param>
        /// <param name="logger">
        /// The logger to use to log messages.
        /// </param>
        public DtxProtocol(Stream input, Stream output, AppleVersion iosVersion, AppleVersion xcodeVersion, ILogger<DtxProtocol> logger)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            ArgumentNullException.ThrowIfNull(output);
            ArgumentNullException.ThrowIfNull(logger);
            ArgumentNullException.ThrowIfNull(iosVersion);
            ArgumentNullException.ThrowIfNull(xcodeVersion);

            // The reader and writer take ownership of the streams and close them in Dispose.
            this.Reader = new DtxReader(input);
            this.Writer = new BinaryWriter(output);
            this.XcodeVersion = xcodeVersion;
            this.iOSVersion = iosVersion;
            this.logger = logger;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DtxProtocol"/> class.
        /// </summary>
        protected DtxProtocol()
        {
        }

        /// <summary>
        /// Gets the underlying <see cref="DtxReader"/> that is used to read messages.
        /// </summary>
        public DtxReader Reader { get; private set; }

        /// <summary>
        /// Gets the underlying <see cref="BinaryWriter"/> that is used to write messages.
        /// </summary>
        public BinaryWriter Writer { get; private set; }

        /// <summary>
        /// Gets the iOS version of the target device.
        /// </summary>
        public virtual AppleVersion iOSVersion { get; protected set; }

        /// <summary>
        /// Gets the Xcode version on this computer.
        /// </summary>
        public virtual AppleVersion XcodeVersion { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the copy expects reply should be false
        /// </summary>
        public bool CopyExpectsReply
        {
            get
            {
                // Passed to every write. For example, Xcode 9 gives true and Xcode 10 gives false.
                return this.XcodeVersion.Major < 10;
            }
        }

        /// <summary>
        /// Set by Dispose and checked by WriteDtxMessageAsync; reads do not check it.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Reads a message from the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// The message that was read from the device.
        /// </returns>
        public virtual async Task<DtxMessage?> ReadDtxMessageAsync(CancellationToken cancellationToken)
        {
            // Cancellation while waiting throws before the lock is taken, so the finally block
            // never releases a lock that was not acquired.
            await this.readLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // Returns null when the stream has no further message; callers treat that as the
                // end of the connection.
                return await this.Reader.ReadDtxMessageAsync(cancellationToken);
            }
            finally
            {
                this.readLock.Release();
            }
        }

        /// <summary>
        /// Writes a message to the device.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        /// <param name="reuseObjectIds">
        /// Depending on the iOS version and DTX message type, the object ID can be omitted if it's
        /// the same as the last one used.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public virtual Task WriteDtxMessageAsync(DtxMessage message, bool reuseObjectIds, CancellationToken cancellationToken)
        {
            return this.WriteDtxMessageAsync(message, reuseObjectIds, false, cancellationToken);
        }

        /// <summary>
        /// Writes a message to the device.
        /// </summary>
        /// <param name="message">
        /// The message to write.
        /// </param>
        /// <param name="reuseObjectIds">
        /// Depending on the iOS version and DTX message type, the object ID can be omitted if it's
        /// the same as the last one used.
        /// </param>
        /// <param name="uidsAreEqual">
        /// A value indicating whether UID's are the same as the message object IDs.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public virtual async Task WriteDtxMessageAsync(DtxMessage message, bool reuseObjectIds, bool uidsAreEqual, CancellationToken cancellationToken)
        {
            // Disposal is checked before the lock is taken, so writes after Dispose fail right
            // away.
            Verify.NotDisposed(this);
            ArgumentNullException.ThrowIfNull(message);

            await this.sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // Writes straight to the base stream, bypassing the BinaryWriter's own buffering.
                await this.Writer.BaseStream.WriteDtxMessageAsync(message, this.CopyExpectsReply, reuseObjectIds, uidsAreEqual, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                this.sendLock.Release();
            }
        }

        /// <summary>
        /// The semaphores are not disposed, and IsDisposed is set only after both streams have been
        /// released.
        /// </summary>
        public virtual void Dispose()
        {
            this.Reader.Dispose();
            this.Writer.Dispose();

            this.IsDisposed = true;
        }
    }
}
