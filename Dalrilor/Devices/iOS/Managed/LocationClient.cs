using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Allows clients to simulate the GPS location on the iOS device.
    /// </summary>
    public class LocationClient : IDisposable
    {
        public const string ServiceName = "com.apple.dt.simulatelocation";

        private const int UpdateLocation = 0;

        private const int StopLocationService = 1;

        private readonly Stream stream;

        private bool stopped;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> which represents the connection to the service.
        /// </param>
        public LocationClient(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.stream = stream;
        }

        /// <summary>
        /// Create a new <see cref="LocationClient"/>.
        /// </summary>
        /// <param name="muxer">
        /// The muxer to use to connect to the device.
        /// </param>
        /// <param name="device">
        /// The device on which the app is installed. You can find this object by using <see cref="MuxerClient.GetDevices"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token for cancelling the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task<LocationClient> Create(MuxerDeviceClient muxer, MuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            return new LocationClient(await muxer.Connect(device, LocationClient.ServiceName, cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// Override the device's current location to any geographic location.
        /// </summary>
        /// <param name="latitude">
        /// The latitude of the desired location.
        /// </param>
        /// <param name="longitude">
        /// The longitude of the desired location.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token for cancelling the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task SetLocation(double latitude, double longitude, CancellationToken cancellationToken)
        {
            if (this.stopped)
            {
                throw new InvalidOperationException();
            }

            await this.stream.WriteInt32BigEndianAsync(LocationClient.UpdateLocation, cancellationToken).ConfigureAwait(false);
            await this.WriteNumber(latitude, cancellationToken).ConfigureAwait(false);
            await this.WriteNumber(longitude, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Request the remote to stop the location simulation.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token for cancelling the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task Stop(CancellationToken cancellationToken)
        {
            if (this.stopped)
            {
                throw new InvalidOperationException();
            }

            await this.stream.WriteInt32BigEndianAsync(LocationClient.StopLocationService, cancellationToken).ConfigureAwait(false);

            this.stopped = true;
        }

        public void Dispose() => this.stream.Dispose();

        private async Task WriteNumber(double value, CancellationToken cancellationToken)
        {
            string text = value.ToString("G", CultureInfo.InvariantCulture);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            await this.stream.WriteInt32BigEndianAsync(bytes.Length, cancellationToken).ConfigureAwait(false);
            await this.stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
        }
    }
}
