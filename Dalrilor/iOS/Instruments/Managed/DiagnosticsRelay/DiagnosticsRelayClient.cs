using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Managed;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed.DiagnosticsRelay
{
    /// <summary>
    /// A client of the diagnostics relay of an iOS device, which restarts the device.
    /// </summary>
    public class DiagnosticsRelayClient : IDisposable
    {
        /// <summary>
        /// The name of the diagnostics relay service.
        /// </summary>
        public const string ServiceName = "com.apple.mobile.diagnostics_relay";

        private readonly Stream stream;
        private readonly ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsRelayClient"/> class.
        /// </summary>
        /// <param name="stream">A connection to the diagnostics relay service.</param>
        /// <param name="logger">The logger to use.</param>
        public DiagnosticsRelayClient(Stream stream, ILogger logger)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Connects to the diagnostics relay of a device.
        /// </summary>
        /// <param name="muxer">The <see cref="IMuxerDeviceClient"/> that is connected to the device.</param>
        /// <param name="device">The device to connect to.</param>
        /// <param name="loggerFactory">Creates the logger of the client.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The connected client.</returns>
        public static async Task<DiagnosticsRelayClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, ILoggerFactory loggerFactory, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            Stream stream = await muxer.Connect(device, ServiceName, true, cancellationToken).ConfigureAwait(false);
            return new DiagnosticsRelayClient(stream, loggerFactory.CreateLogger<DiagnosticsRelayClient>());
        }

        /// <summary>
        /// Restarts the device once this client disconnects.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The status the device replied with.</returns>
        public async Task<DiagnosticsStatus> Restart(CancellationToken cancellationToken)
        {
            var request = new NSDictionary { { "Request", "Restart" }, { "WaitForDisconnect", true } };
            await this.stream.WritePropertyListAsync(request, false, cancellationToken).ConfigureAwait(false);
            NSDictionary reply = await this.stream.ReadDictionaryAsync(cancellationToken).ConfigureAwait(false);

            Enum.TryParse(reply.GetString("Status"), out DiagnosticsStatus status);
            this.logger.LogInformation("The device replied {Status} to the restart request.", status);
            return status;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.stream.Dispose();
        }
    }
}
