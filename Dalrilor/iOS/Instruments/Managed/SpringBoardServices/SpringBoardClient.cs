using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Managed;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed.SpringBoardServices
{
    /// <summary>
    /// A client of the SpringBoard services of an iOS device.
    /// </summary>
    public class SpringBoardClient : ISpringBoardClient
    {
        /// <summary>
        /// The name of the SpringBoard service.
        /// </summary>
        public const string ServiceName = "com.apple.springboardservices";

        private readonly Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpringBoardClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// A connection to the SpringBoard service.
        /// </param>
        public SpringBoardClient(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>
        /// Connects to the SpringBoard service of a device.
        /// </summary>
        /// <param name="muxer">The <see cref="IMuxerDeviceClient"/> that is connected to the device.</param>
        /// <param name="device">The device to connect to.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The connected client.</returns>
        public static async Task<SpringBoardClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            Stream stream = await muxer.Connect(device, ServiceName, true, cancellationToken).ConfigureAwait(false);
            return new SpringBoardClient(stream);
        }

        /// <inheritdoc/>
        public async Task<SpringBoardServicesInterfaceOrientation> GetInterfaceOrientation(CancellationToken cancellationToken)
        {
            await this.stream.WritePropertyListAsync(new NSDictionary { { "command", "getInterfaceOrientation" } }, true, cancellationToken).ConfigureAwait(false);
            NSDictionary reply = await this.stream.ReadDictionaryAsync(cancellationToken).ConfigureAwait(false);

            if (!reply.TryGetValue("interfaceOrientation", out NSObject value) || !(value is NSNumber orientation))
            {
                throw new InvalidDataException("SpringBoard did not report the interface orientation.");
            }

            return (SpringBoardServicesInterfaceOrientation)orientation.ToInt();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.stream.Dispose();
        }
    }
}
