using Dalrilor.Devices.iOS.Managed.LockdownMessages;
using Dalrilor.Primitives;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Initializes an Lockdown session between the PC and an iOS device.
    /// </summary>
    public class LockdownClient : ILockdownClient, IDisposable
    {
        private const int LockdownPort = 62078;

        private readonly Stream rawStream;

        private readonly IMuxerDeviceClient muxer;

        private readonly IMuxerDevice device;

        private string deviceBuid;

        private PairingRecord pairingRecord;

        private string sessionId;

        private readonly SslFactory sslFactory = new SslFactory();

        /// <summary>
        /// Gets or sets the text to use to identify this <see cref="LockdownClient"/>.
        /// </summary>
        public string Label { get; set; } = "xcodebuild";

        /// <summary>
        /// Initializes a new instance of the <see cref="LockdownClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> which connects to the <see cref="LockdownPort"/> on the device.
        /// </param>
        /// <param name="muxer">
        /// The <see cref="IMuxerDeviceClient"/> to use when connecting to the device.
        /// </param>
        /// <param name="device">
        /// The <see cref="IMuxerDevice"/> which represents the iOS device.
        /// </param>
        public LockdownClient(Stream stream, IMuxerDeviceClient muxer, IMuxerDevice device)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.rawStream = stream;

            this.Stream = stream;
            this.muxer = muxer;
            this.device = device;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="LockdownClient"/> class from being created.
        /// Use the <see cref="Connect(IMuxerDeviceClient, IMuxerDevice, CancellationToken)"/> method to create instances of this
        /// object.
        /// </summary>
        protected LockdownClient()
        {
        }

        /// <summary>
        /// Gets the Pairing Record retrieved from the device. This record is unique to the PC that was trusted by the user,
        /// and will be used to establish encrypted communication with that host.
        /// </summary>
        public virtual PairingRecord PairingRecord
        {
            get
            {
                return this.pairingRecord;
            }
        }

        /// <summary>
        /// Gets the error which happened when the <see cref="StartSession(CancellationToken)"/> operation was attempted.
        /// </summary>
        public string? StartSessionError { get; private set; }

        /// <summary>
        /// Gets the <see cref="Stream"/> to use to communicate with the device.
        /// </summary>
        protected Stream Stream { get; private set; }

        /// <summary>
        /// Open a new Lockdown session with an iOS device, and query its type.
        /// </summary>
        /// <param name="muxer">
        /// An <see cref="IMuxerDeviceClient"/> object which can communicate with the usbmuxd daemon.
        /// </param>
        /// <param name="device">
        /// An <see cref="IMuxerDevice"/> which represents the device to communicate with.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the connection to the lockdownd daemon should be closed.
        /// </param>
        /// <returns>
        /// A <see cref="LockdownClient"/> which can be used to communciate over the established Lockdown session.
        /// </returns>
        public static async Task<LockdownClient> Connect(IMuxerDeviceClient muxer, IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            Stream stream = await muxer.Connect(device, LockdownClient.LockdownPort, cancellationToken).ConfigureAwait(false);
            LockdownClient client = new LockdownClient(stream, muxer, device);

            string deviceType = await client.QueryType(cancellationToken).ConfigureAwait(false);

            if (deviceType != "com.apple.mobile.lockdown")
            {
                throw new InvalidOperationException();
            }

            return client;
        }

        /// <summary>
        /// Query the Lockdown daemon for the type of service it provides
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the connection to the lockdownd daemon should be closed.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> which contains the type of service the daemon provides.
        /// </returns>
        public async Task<string> QueryType(CancellationToken cancellationToken)
        {
            await this.WriteLockdownMessageAsync(new LockdownMessage() { Label = this.Label, Request = "QueryType" }, cancellationToken).ConfigureAwait(false);
            LockdownResponse result = await this.ReadLockdownMessageAsync<LockdownResponse>(cancellationToken).ConfigureAwait(false);

            return result.Type;
        }

        /// <summary>
        /// Send a StartSession packet and read the response, without enabling SSL.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task<StartSessionResponse> RawStartSession(CancellationToken cancellationToken)
        {
            if (this.sessionId != null)
            {
                throw new InvalidOperationException();
            }

            if (this.deviceBuid == null)
            {
                this.deviceBuid = await this.muxer.ReadBuid(this.device, cancellationToken).ConfigureAwait(false);
            }

            if (this.pairingRecord == null)
            {
                this.pairingRecord = await this.muxer.ReadPairRecordData(this.device, cancellationToken).ConfigureAwait(false);
            }

            if (this.pairingRecord == null)
            {
                throw new InvalidOperationException("Could not retrieve the paring record for device " + this.device.Udid);
            }

            await this.WriteLockdownMessageAsync(new StartSessionMessage() { Label = this.Label, HostID = this.pairingRecord.HostId, Request = "StartSession", SystemBUID = this.pairingRecord.SystemBUID }, cancellationToken).ConfigureAwait(false);
            return await this.ReadLockdownMessageAsync<StartSessionResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a secure session with a device, and requests the device to use SSL.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task StartSession(CancellationToken cancellationToken)
        {
            if (!await this.TryStartSession(cancellationToken).ConfigureAwait(false))
            {
                throw new Exception("Could not start a Lockdown session. Has the device been trusted?");
            }
        }

        /// <summary>
        /// Starts a secure session with a device, and requests the device to use SSL.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task<bool> TryStartSession(CancellationToken cancellationToken)
        {
            this.StartSessionError = null;
            StartSessionResponse result = await this.RawStartSession(cancellationToken).ConfigureAwait(false);

            this.sessionId = result.SessionID;

            if (result.Error != null)
            {
                this.StartSessionError = result.Error;
                return false;
            }

            if (result.EnableSessionSSL)
            {
                Stream sslStream = await this.sslFactory.EnableSsl(this.rawStream, this.pairingRecord, true, cancellationToken).ConfigureAwait(false);
                this.Stream = sslStream;
            }

            return true;
        }

        /// <summary>
        /// Stops a secure session with a device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task StopSession(CancellationToken cancellationToken)
        {
            if (this.sessionId == null)
            {
                throw new InvalidOperationException();
            }

            await this.WriteLockdownMessageAsync(new StopSessionRequest() { Label = this.Label, SessionID = this.sessionId, Request = "StopSession" }, cancellationToken).ConfigureAwait(false);
            await this.ReadLockdownMessageAsync<LockdownResponse>(cancellationToken).ConfigureAwait(false);

            // Stop SSL
            await this.sslFactory.DisableSsl(this.Stream, cancellationToken).ConfigureAwait(false);

            this.Stream = this.rawStream;
            this.sessionId = null;
        }

        /// <summary>
        /// Requests from the iOS device to start a service. After the service has been started, communicate with the service
        /// by connecting to the port number returned by this method.
        /// </summary>
        /// <param name="serviceName">
        /// The name of the service to start.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task<ServiceDescriptor> StartService(string serviceName, CancellationToken cancellationToken)
        {
            if (serviceName == null)
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            await this.WriteLockdownMessageAsync(
                new StartServiceRequest()
                {
                    Label = this.Label,
                    Request = "StartService",
                    Service = serviceName,
                }, cancellationToken).ConfigureAwait(false);

            StartServiceResponse result = await this.ReadLockdownMessageAsync<StartServiceResponse>(cancellationToken).ConfigureAwait(false);

            if (result.Error != null)
            {
                throw new Exception(result.Error);
            }

            return new ServiceDescriptor()
            {
                Port = (ushort)result.Port,
                EnableServiceSSL = result.EnableServiceSSL,
                ServiceName = serviceName,
            };
        }

        /// <summary>
        /// Gets the product version number of the mobile OS currently running on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns the product version number.
        /// </returns>
        public Task<string> GetProductVersion(CancellationToken cancellationToken)
        {
            return this.GetValue("ProductVersion", cancellationToken);
        }

        /// <summary>
        /// Gets the build number of the mobile OS currently running on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns the build version number.
        /// </returns>
        public Task<string> GetBuildVersion(CancellationToken cancellationToken)
        {
            return this.GetValue("BuildVersion", cancellationToken);
        }

        /// <summary>
        /// Gets the product name of the mobile OS currently running on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns the product name.
        /// </returns>
        public Task<string> GetProductName(CancellationToken cancellationToken)
        {
            return this.GetValue("ProductName", cancellationToken);
        }

        /// <summary>
        /// Gets the product type of the mobile OS currently running on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns the product type.
        /// </returns>
        public Task<string> GetProductType(CancellationToken cancellationToken)
        {
            return this.GetValue("ProductType", cancellationToken);
        }

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns the device name.
        /// </returns>
        public Task<string> GetDeviceName(CancellationToken cancellationToken)
        {
            return this.GetValue("DeviceName", cancellationToken);
        }

        /// <summary>
        /// Gets the class of the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns the device class.
        /// </returns>
        public Task<string> GetDeviceClass(CancellationToken cancellationToken)
        {
            return this.GetValue("DeviceClass", cancellationToken);
        }

        /// <summary>
        /// Gets the CPU architecture of the device,
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task<CpuType> GetCpuArchitecture(CancellationToken cancellationToken)
        {
            var value = await this.GetValue("CPUArchitecture", cancellationToken).ConfigureAwait(false);

            if (string.Equals(value, "i386", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.X86;
            }
            else if (string.Equals(value, "x86_64", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.X86_64;
            }
            else if (string.Equals(value, "ARM", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.ARM;
            }
            else if (string.Equals(value, "ARMV7", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.ARMv7;
            }
            else if (string.Equals(value, "ARMV7s", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.ARMv7;
            }
            else if (string.Equals(value, "armv7k", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.ARMv7;
            }
            else if (string.Equals(value, "ARM64", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.ARM64;
            }
            else if (string.Equals(value, "arm64_32", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.ARM64;
            }
            else if (string.Equals(value, "arm64e", StringComparison.OrdinalIgnoreCase))
            {
                return CpuType.ARM64e;
            }
            else
            {
                throw new ArgumentOutOfRangeException($"Unknown CPU architecture: {value}.");
            }
        }

        /// <summary>
        /// Gets the value of a specified key in the device's Value database.
        /// </summary>
        /// <param name="key">
        /// The key to return.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task<string> GetValue(string key, CancellationToken cancellationToken)
        {
            return this.GetValue<string>(null, key, cancellationToken);
        }

        /// <summary>
        /// Gets the value of a specified key in a specified domain of the device's Value database.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value to retrieve.
        /// </typeparam>
        /// <param name="domain">
        /// The domain which contains the value to return.
        /// </param>
        /// <param name="key">
        /// The key to return.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task<T> GetValue<T>(string domain, string key, CancellationToken cancellationToken)
        {
            await this.WriteLockdownMessageAsync(
                new GetValueRequest()
                {
                    Label = this.Label,
                    Domain = domain,
                    Key = key,
                    Request = "GetValue",
                }, cancellationToken).ConfigureAwait(false);

            var result = await this.ReadLockdownMessageAsync<LockdownResponse<T>>(cancellationToken).ConfigureAwait(false);
            return result.Value;
        }

        /// <summary>
        /// Sets the value of a specified key in the device's Value database.
        /// </summary>
        /// <param name="domain">
        /// The domain which contains the value to return.
        /// </param>
        /// <param name="key">
        /// The key set to set.
        /// </param>
        /// <param name="value">
        /// The value that the <paramref name="key"/> will be set to.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task SetValue<T>(string domain, string key, T value, CancellationToken cancellationToken)
        {
            await this.WriteLockdownMessageAsync(
                new SetValueRequest<T>()
                {
                    Label = this.Label,
                    Domain = domain,
                    Key = key,
                    Request = "SetValue",
                    Value = value,
                },
                cancellationToken).ConfigureAwait(false);

            await this.ReadLockdownMessageAsync<LockdownResponse>(cancellationToken).ConfigureAwait(false);
        }

        public void Dispose()
        {
            if (this.Stream != this.rawStream)
            {
                this.Stream.Dispose();
            }

            this.rawStream?.Dispose();
        }

        protected virtual Task WriteLockdownMessageAsync(LockdownMessage message, CancellationToken cancellationToken)
        {
            return this.Stream.WriteLockdownMessageAsync(message, cancellationToken);
        }

        protected virtual Task<T> ReadLockdownMessageAsync<T>(CancellationToken cancellationToken)
        {
            return this.Stream.ReadLockdownMessageAsync<T>(cancellationToken);
        }
    }
}
