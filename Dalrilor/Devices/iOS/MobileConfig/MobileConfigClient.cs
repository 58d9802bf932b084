using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Devices.iOS.Managed;

namespace Dalrilor.Devices.iOS.MobileConfig
{
    /// <summary>
    /// Communicates with the iOS Mobile Configuration service.
    /// </summary>
    internal class MobileConfigClient : IDisposable
    {
        /// <summary>
        /// Lockdown service name that Create passes to the muxer when it connects.
        /// </summary>
        public const string ServiceName = "com.apple.mobile.MCInstall";
        private readonly System.IO.Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="MobileConfigClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="System.IO.Stream"/> which allows communicating with the device.
        /// </param>
        public MobileConfigClient(System.IO.Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.stream = stream;
        }

        /// <summary>
        /// Asynchronously instantiates a new instance of the <see cref="MobileConfigClient"/> class.
        /// </summary>
        /// <param name="muxer">
        /// The muxer to use for communicating with the device.
        /// </param>
        /// <param name="device">
        /// The device to connect to.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task<MobileConfigClient> Create(MuxerDeviceClient muxer, MuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            return new MobileConfigClient(await muxer.Connect(device, ServiceName, cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// Sends one GetProfileList request and reads one reply on the shared stream, so calls on
        /// one instance must not overlap. Any status other than "Acknowledged" throws.
        /// </summary>
        public async Task<Dictionary<string, ProfileMetadata>> ListProfiles(CancellationToken cancellationToken)
        {
            var messageObject = new Dictionary<string, object>()
            {
                { "RequestType", "GetProfileList" }
            };

            // The request is written as a binary plist inside a lockdown message.
            await this.stream.WriteLockdownObjectAsBinaryPlistAsync(messageObject, cancellationToken).ConfigureAwait(false);

            var response = await this.stream.ReadLockdownMessageAsync<MobileConfigResponse>(cancellationToken).ConfigureAwait(false);

            if (response.Status != "Acknowledged")
            {
                throw new Exception();
            }

            return response.ProfileMetadata;
        }

        public void Dispose()
        {
            this.stream.Dispose();
        }
    }
}
