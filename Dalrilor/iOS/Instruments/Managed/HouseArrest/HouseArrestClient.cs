using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.iOS.Instruments.Managed.Afc;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed.HouseArrest
{
    /// <summary>
    /// Client of the house arrest service, which opens the data container of an installed app as
    /// an AFC file system.
    /// </summary>
    public class HouseArrestClient : IDisposable
    {
        public const string ServiceName = "com.apple.mobile.house_arrest";

        private readonly Stream stream;

        public HouseArrestClient(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        public static async Task<HouseArrestClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            Stream stream = await muxer.Connect(device, ServiceName, true, cancellationToken).ConfigureAwait(false);
            return new HouseArrestClient(stream);
        }

        /// <summary>
        /// Vends the data container of the app <paramref name="bundleIdentifier"/>. The connection
        /// then carries AFC, so the returned client takes it over.
        /// </summary>
        public async Task<AfcClient> OpenAppStorage(string bundleIdentifier, CancellationToken cancellationToken)
        {
            await this.stream.WritePropertyListAsync(new NSDictionary { { "Command", "VendContainer" }, { "Identifier", bundleIdentifier } }, false, cancellationToken).ConfigureAwait(false);
            NSDictionary reply = await this.stream.ReadDictionaryAsync(cancellationToken).ConfigureAwait(false);

            if (reply.GetString("Error") != null || reply.GetString("Status") != "Complete")
            {
                throw new InvalidOperationException($"The container of {bundleIdentifier} could not be opened: {reply.GetString("Error")}");
            }

            return new AfcClient(this.stream);
        }

        public void Dispose()
        {
            this.stream.Dispose();
        }
    }
}
