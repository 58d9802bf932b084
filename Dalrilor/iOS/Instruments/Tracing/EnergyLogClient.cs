namespace Dalrilor.iOS.Instruments.Tracing
{
    using Microsoft.Extensions.Logging;
    using Dalrilor.Devices.iOS;
    using Dalrilor.Devices.iOS.Instruments;
    using Dalrilor.Devices.iOS.Managed;
    using Dalrilor.Instruments;
    using System;
    using System.Buffers.Binary;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Implements the client side of the com.apple.instruments.server.services.power
    /// service, which captures energy measurements on the remote device
    /// </summary>
    public class EnergyLogClient : TracingClient, IEnergyLogClient
    {
        // Maps the PowerMeasurementType enum value to the corresponding file on the
        // device.
        private static readonly Dictionary<PowerMeasurementType, string> PowerMeasurementSources = new Dictionary<PowerMeasurementType, string>()
        {
            { PowerMeasurementType.PowerState,              "live/power_state.dat" },
            { PowerMeasurementType.Level,                   "live/level.dat" },
            { PowerMeasurementType.Bluetooth,               "live/bluetooth.dat" },
            { PowerMeasurementType.NetworkActivity,         "live/network_activity.dat" },
            { PowerMeasurementType.Gps,                     "live/gps.dat" },
            { PowerMeasurementType.Activity,                "live/activity.dat" },
            { PowerMeasurementType.PowerSourceEvents,       "live/powersrc_events.dat" },
            { PowerMeasurementType.Wifi,                    "live/wifi.dat" },
            { PowerMeasurementType.Brightness,              "live/brightness.dat" },
        };

        /// <summary>
        /// Assigned either by OnConnected or by the internal constructor. CaptureEnergyLog
        /// dereferences it, so it must be set before a capture starts.
        /// </summary>
        private PowerChannel powerChannel;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnergyLogClient" /> class.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> that represents a network connection to the device.
        /// </param>
        /// <param name="iosVersion">
        /// The iOS version installed on the device.
        /// </param>
        /// <param name="ownsStream">
        /// Whether the <see cref="EnergyLogClient"/> class owns the <paramref name="stream"/>.
        /// If the <paramref name="ownsStream"/> value is set to <c>true</c>, disposing
        /// the <see cref="EnergyLogClient"/> class will dispose the <paramref name="stream"/> as well.
        /// </param>
        public EnergyLogClient(Stream stream, AppleVersion iosVersion, bool ownsStream = true)
            : base(stream, iosVersion, ownsStream)
        {
        }

        /// <summary>
        /// Wraps an existing PowerChannel rather than a connection. The base gets Stream.Null and
        /// is told it does not own it, so disposing this client leaves the channel's transport
        /// alone.
        /// </summary>
        internal EnergyLogClient(PowerChannel powerChannel, AppleVersion iosVersion)
            : base(Stream.Null, iosVersion, false)
        {
            this.powerChannel = powerChannel;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="EnergyLogClient"/> class.
        /// </summary>
        /// <param name="muxer">
        /// A <see cref="IMuxerDeviceClient"/> which allows the <see cref="EnergyLogClient"/> to communicate
        /// with the <paramref name="device"/>.
        /// </param>
        /// <param name="device">
        /// A <see cref="IMuxerDevice"/> that represents the device the <see cref="EnergyLogClient"/> connects to.
        /// </param>
        /// <param name="iosVersion">
        /// The version of iOS which is installed on the device.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task<EnergyLogClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, AppleVersion iosVersion, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (iosVersion == null)
            {
                throw new ArgumentException(nameof(device));
            }

            // Both service names are handed to the muxer. The flag is true for iOS 13.6 and later.
            Stream stream = await muxer.Connect(device, ServiceName, SecureServiceName, iosVersion >= AppleVersion.iOS13_6, cancellationToken).ConfigureAwait(false);

            return new EnergyLogClient(stream, iosVersion, true);
        }

        /// <summary>
        /// Called when the instruments protocol has been succesfully established.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public override async Task OnConnected(CancellationToken cancellationToken)
        {
            // The index 9 requested here must equal the index given to PowerChannel below.
            // ReadStreamData only reads messages addressed to that index.
            await this.ControlChannel.RequestChannel(9, "com.apple.instruments.server.services.power", cancellationToken).ConfigureAwait(false);
            // The channel exists only after the device accepts the request. A failed
            // RequestChannel leaves powerChannel unset.
            this.powerChannel = new PowerChannel(Dispatcher, 9);
        }

        /// <summary>
        /// Starts capturing the energy log, and writes the data into a Stream
        /// </summary>
        /// <param name="processMeasurement">
        /// <para>
        /// A method which allows you to process the individual measurements. When this
        /// delegate returns <c>true</c>, the <see cref="EnergyLogClient" /> will continue with the
        /// next measurement. If the delegate returns <c>false</c>, capturing will end and
        /// the method will return.
        /// </para>
        /// <para>
        /// If you do not want to receive any call backs as measurements are processed, you can
        /// use <code>m => true</code>.
        /// </para>
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task CaptureEnergyLog(Func<PowerMeasurement, bool> processMeasurement, CancellationToken cancellationToken)
        {
            if (processMeasurement == null)
            {
                throw new ArgumentNullException(nameof(processMeasurement));
            }

            // Maps each measurement type to the stream id the device assigned. Incoming data
            // carries only the id, and this map turns it back into a type.
            Dictionary<PowerMeasurementType, int> powerMeasurementStreams = new Dictionary<PowerMeasurementType, int>();
            foreach (KeyValuePair<PowerMeasurementType, string> powerMeasurementSource in PowerMeasurementSources)
            {
                // Sources are opened one at a time in dictionary order. An exception here leaves
                // the already opened streams without a matching EndStreamTransfer.
                int streamId = await this.powerChannel.OpenStreamForPath(powerMeasurementSource.Value, cancellationToken).ConfigureAwait(false);
                powerMeasurementStreams.Add(powerMeasurementSource.Key, streamId);

                InstrumentsEventSource.Instance.Logger.LogInformation($"Opened power measurement source {powerMeasurementSource} as stream {streamId}");
            }

            // Get the starting time of measurements.
            DateTimeOffset startTime = DateTimeOffset.UtcNow;
            // startTime is taken just before this call. Every measurement timestamp is later added
            // to it, so the wall-clock times are only as close as this instant is to the device's
            // zero.
            await this.DeviceInfoChannel.MachTimeInfo(cancellationToken).ConfigureAwait(false);

            // All streams are opened before any transfer starts, so every id is in the map before
            // the first data message can arrive.
            foreach (var kvp in powerMeasurementStreams)
            {
                InstrumentsEventSource.Instance.Logger.LogInformation($"Starting stream {kvp.Value}");
                await this.powerChannel.StartStreamTransfer(kvp.Value, cancellationToken).ConfigureAwait(false);
            }

            await this.DeviceInfoChannel.ExecNameForPid(0, cancellationToken).ConfigureAwait(false);

            bool shouldContinue = true;

            // The loop ends on cancellation, when the callback returns false, or when the channel
            // reports a disconnect through a null result.
            while (!cancellationToken.IsCancellationRequested && shouldContinue)
            {
                StreamData result = await this.powerChannel.ReadStreamData(cancellationToken).ConfigureAwait(false);

                if (result == null)
                {
                    InstrumentsEventSource.Instance.Logger.LogInformation("The device has disconnected or closed the event source stream. Disconnecting");
                    break;
                }

                // StreamData guarantees data or control. When a message carries both, only the
                // data is processed.
                if (result.Data != null)
                {
                    PowerMeasurement measurement;

                    // Single throws when the id was not opened above or matches more than one
                    // type.
                    var kvp = powerMeasurementStreams.Single(p => p.Value == result.Stream);
                    PowerMeasurementType type = kvp.Key;

                    // Each data message must hold exactly one frame: an 8-byte big-endian double
                    // timestamp, then the payload. Frame sizes are Activity 48 bytes,
                    // NetworkActivity 208, Level and Brightness 24, single-byte states 9.
                    // PowerSourceEvents is 10 plus its length prefix.
                    using (MemoryStream stream = new MemoryStream(result.Data))
                    {
                        switch (type)
                        {
                            case PowerMeasurementType.Activity:
                                PowerMeasurementReader<Activity> activityReader = new PowerMeasurementReader<Activity>(stream, 40, Activity.Parse);
                                measurement = await activityReader.Read(cancellationToken).ConfigureAwait(false);
                                break;

                            case PowerMeasurementType.NetworkActivity:
                                PowerMeasurementReader<NetworkActivity> networkReader = new PowerMeasurementReader<NetworkActivity>(stream, 200, NetworkActivity.Parse);
                                measurement = await networkReader.Read(cancellationToken).ConfigureAwait(false);
                                break;

                            case PowerMeasurementType.Level:
                            case PowerMeasurementType.Brightness:
                                // Only the second half of the 16-byte payload is decoded, as a
                                // big-endian double. Bytes 16 to 23 of the frame hold the value.
                                PowerMeasurementReader<double> doubleReader = new PowerMeasurementReader<double>(stream, 16, (mem) => BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(mem.Slice(8, 8).Span)));
                                measurement = await doubleReader.Read(cancellationToken).ConfigureAwait(false);
                                break;

                            case PowerMeasurementType.PowerState:
                                PowerMeasurementReader<double> powerStateReader = new PowerMeasurementReader<double>(stream, 1, (mem) => (double)mem.Span[0]);
                                measurement = await powerStateReader.Read(cancellationToken).ConfigureAwait(false);
                                break;

                            case PowerMeasurementType.PowerSourceEvents:
                                // Payload size 0 switches the reader to a 2-byte little-endian
                                // length prefix followed by that many UTF-8 bytes.
                                PowerMeasurementReader<string> stringReader = new PowerMeasurementReader<string>(stream, 0, (mem) => Encoding.UTF8.GetString(mem.Span));
                                measurement = await stringReader.Read(cancellationToken).ConfigureAwait(false);
                                break;

                            case PowerMeasurementType.Bluetooth:
                            case PowerMeasurementType.Gps:
                            case PowerMeasurementType.Wifi:
                                // The single byte is cast straight to DeviceState, so a byte with
                                // no matching member still yields a value.
                                PowerMeasurementReader<DeviceState> stateReader = new PowerMeasurementReader<DeviceState>(stream, 1, (mem) => (DeviceState)mem.Span[0]);
                                measurement = await stateReader.Read(cancellationToken).ConfigureAwait(false);
                                break;

                            default:
                                throw new ArgumentOutOfRangeException($"Got unexpected measurement type {type}");
                        }

                        // A message longer than one frame is rejected rather than silently
                        // dropping the trailing records.
                        if (stream.Position != stream.Length)
                        {
                            throw new InvalidDataException("Unable to consume all data");
                        }
                    }

                    measurement.Type = type;
                    // Example: a timestamp of 2.5 s yields startTime plus 2.5 seconds.
                    measurement.AbsoluteTime = startTime.Add(measurement.Timestamp);

                    shouldContinue = processMeasurement(measurement);
                }
                else if (result.Control != null)
                {
                    InstrumentsEventSource.Instance.Logger.LogInformation($"Got control message {result.Control} for stream {result.Stream}");
                }
            }

            // Transfers are ended in the reverse of the order they were started. This is reached
            // only when the loop exits normally, not when an exception is thrown.
            foreach (KeyValuePair<PowerMeasurementType, int> powerMeasurementStream in powerMeasurementStreams.Reverse())
            {
                await this.powerChannel.EndStreamTransfer(powerMeasurementStream.Value, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
