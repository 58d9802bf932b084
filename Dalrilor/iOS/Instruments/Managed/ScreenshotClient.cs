using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Managed;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed
{
    /// <summary>
    /// A client of the screenshot service of an iOS device. The service speaks the device link
    /// protocol: binary property list arrays, which start with a version exchange.
    /// </summary>
    public class ScreenshotClient : IScreenshotClient
    {
        /// <summary>
        /// The name of the screenshot service; it needs the developer disk image.
        /// </summary>
        public const string ServiceName = "com.apple.mobile.screenshotr";

        private const string ProcessMessage = "DLMessageProcessMessage";

        private readonly Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenshotClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// A connection to the screenshot service.
        /// </param>
        public ScreenshotClient(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>
        /// Connects to the screenshot service of a device. Call <see cref="Connect"/> before the
        /// first screenshot.
        /// </summary>
        /// <param name="muxer">The <see cref="IMuxerDeviceClient"/> that is connected to the device.</param>
        /// <param name="device">The device to connect to.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The client.</returns>
        public static async Task<ScreenshotClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            Stream stream = await muxer.Connect(device, ServiceName, true, cancellationToken).ConfigureAwait(false);
            return new ScreenshotClient(stream);
        }

        /// <summary>
        /// Does the device link version exchange and waits until the device is ready.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public async Task Connect(CancellationToken cancellationToken)
        {
            var exchange = await this.stream.ReadPropertyListAsync(cancellationToken).ConfigureAwait(false) as NSArray;
            if (exchange == null || exchange.Count < 2 || exchange[0].ToString() != "DLMessageVersionExchange")
            {
                throw new InvalidDataException("The screenshot service did not start the version exchange.");
            }

            var reply = new NSArray(new NSString("DLMessageVersionExchange"), new NSString("DLVersionsOk"), exchange[1]);
            await this.stream.WritePropertyListAsync(reply, true, cancellationToken).ConfigureAwait(false);

            var ready = await this.stream.ReadPropertyListAsync(cancellationToken).ConfigureAwait(false) as NSArray;
            if (ready == null || ready.Count < 1 || ready[0].ToString() != "DLMessageDeviceReady")
            {
                throw new InvalidDataException("The screenshot service did not become ready.");
            }
        }

        /// <inheritdoc/>
        public async Task<byte[]> CaptureScreenshot(CancellationToken cancellationToken)
        {
            var request = new NSArray(new NSString(ProcessMessage), new NSDictionary { { "MessageType", "ScreenShotRequest" } });
            await this.stream.WritePropertyListAsync(request, true, cancellationToken).ConfigureAwait(false);

            var reply = await this.stream.ReadPropertyListAsync(cancellationToken).ConfigureAwait(false) as NSArray;
            if (reply == null || reply.Count < 2 || reply[0].ToString() != ProcessMessage || !(reply[1] is NSDictionary message)
                || !message.TryGetValue("ScreenShotData", out NSObject data) || !(data is NSData image))
            {
                throw new InvalidDataException("The screenshot service did not return an image.");
            }

            return image.Bytes;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.stream.Dispose();
        }
    }
}
