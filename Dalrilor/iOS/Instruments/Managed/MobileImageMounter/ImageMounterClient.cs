using Claunia.PropertyList;
using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Managed;
using System;
using System.IO;
using ILockdownClient = Dalrilor.Devices.iOS.Managed.ILockdownClient;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed.MobileImageMounter
{
    /// <summary>
    /// A client of the image mounter of an iOS device, which mounts the developer disk image.
    /// </summary>
    public class ImageMounterClient : IDisposable
    {
        /// <summary>
        /// The name of the image mounter service.
        /// </summary>
        public const string ServiceName = "com.apple.mobile.mobile_image_mounter";

        /// <summary>
        /// The type of the developer disk image.
        /// </summary>
        public const string DeveloperImageType = "Developer";

        /// <summary>
        /// Where the device stages an uploaded image.
        /// </summary>
        public const string StagingPath = "/private/var/mobile/Media/PublicStaging/staging.dimage";

        private readonly Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageMounterClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// A connection to the image mounter service.
        /// </param>
        public ImageMounterClient(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>
        /// Connects to the image mounter of a device.
        /// </summary>
        /// <param name="muxer">The <see cref="IMuxerDeviceClient"/> that is connected to the device.</param>
        /// <param name="device">The device to connect to.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The connected client.</returns>
        public static async Task<ImageMounterClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            Stream stream = await muxer.Connect(device, ServiceName, true, cancellationToken).ConfigureAwait(false);
            return new ImageMounterClient(stream);
        }

        /// <summary>
        /// Gets a value indicating whether a developer disk image is mounted.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns><see langword="true"/> when an image is mounted.</returns>
        public async Task<bool> IsDeveloperDiskMounted(CancellationToken cancellationToken)
        {
            NSDictionary reply = await this.Send(new NSDictionary { { "Command", "LookupImage" }, { "ImageType", DeveloperImageType } }, cancellationToken).ConfigureAwait(false);

            if (reply.TryGetValue("ImageSignature", out NSObject signatures) && signatures is NSArray array)
            {
                return array.Count > 0;
            }

            return reply.TryGetValue("ImagePresent", out NSObject present) && present is NSNumber number && number.ToBool();
        }

        /// <summary>
        /// Mounts the developer disk image which matches the version of the device, unless an image
        /// is mounted already. The image is taken from the developer disk store.
        /// </summary>
        /// <param name="lockdown">A lockdown client of the device, to read its version.</param>
        /// <param name="developerDiskDir">The folder of the developer disk store.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        /// <exception cref="DeveloperImageNotFoundException">
        /// The store holds no image for the version of the device.
        /// </exception>
        public async Task EnsureDeveloperDiskMounted(ILockdownClient lockdown, string developerDiskDir, CancellationToken cancellationToken)
        {
            if (lockdown == null)
            {
                throw new ArgumentNullException(nameof(lockdown));
            }

            if (await this.IsDeveloperDiskMounted(cancellationToken).ConfigureAwait(false))
            {
                return;
            }

            await lockdown.StartSession(cancellationToken).ConfigureAwait(false);
            string productVersion = await lockdown.GetProductVersion(cancellationToken).ConfigureAwait(false);
            string buildVersion = await lockdown.GetBuildVersion(cancellationToken).ConfigureAwait(false);
            await lockdown.StopSession(cancellationToken).ConfigureAwait(false);

            DeveloperImage image = DeveloperImage.Get(Version.Parse(productVersion), AppleVersion.Parse(buildVersion), developerDiskDir);
            byte[] signature = File.ReadAllBytes(image.SignaturePath);

            using (var file = File.OpenRead(image.ImagePath))
            {
                await this.UploadImage(file, signature, cancellationToken).ConfigureAwait(false);
            }

            await this.MountImage(signature, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads a developer disk image to the staging path of the device.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="signature">The signature of the image.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public async Task UploadImage(Stream image, byte[] signature, CancellationToken cancellationToken)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            var request = new NSDictionary
            {
                { "Command", "ReceiveBytes" },
                { "ImageType", DeveloperImageType },
                { "ImageSize", image.Length },
                { "ImageSignature", new NSData(signature ?? throw new ArgumentNullException(nameof(signature))) },
            };

            NSDictionary reply = await this.Send(request, cancellationToken).ConfigureAwait(false);
            if (reply.GetString("Status") != "ReceiveBytesAck")
            {
                throw new InvalidOperationException($"The image mounter did not accept the image: {reply.GetString("Status")}.");
            }

            await image.CopyToAsync(this.stream, cancellationToken).ConfigureAwait(false);
            await this.stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            await this.ReadReply(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Mounts the uploaded developer disk image.
        /// </summary>
        /// <param name="signature">The signature of the image.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public Task MountImage(byte[] signature, CancellationToken cancellationToken)
        {
            var request = new NSDictionary
            {
                { "Command", "MountImage" },
                { "ImagePath", StagingPath },
                { "ImageType", DeveloperImageType },
                { "ImageSignature", new NSData(signature ?? throw new ArgumentNullException(nameof(signature))) },
            };

            return this.Send(request, cancellationToken);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.stream.Dispose();
        }

        private async Task<NSDictionary> Send(NSDictionary request, CancellationToken cancellationToken)
        {
            await this.stream.WritePropertyListAsync(request, false, cancellationToken).ConfigureAwait(false);
            return await this.ReadReply(cancellationToken).ConfigureAwait(false);
        }

        private async Task<NSDictionary> ReadReply(CancellationToken cancellationToken)
        {
            NSDictionary reply = await this.stream.ReadDictionaryAsync(cancellationToken).ConfigureAwait(false);

            if (reply.ContainsKey("Error"))
            {
                throw new InvalidOperationException($"The image mounter failed: {reply.GetString("Error")} {reply.GetString("DetailedError")}".TrimEnd());
            }

            return reply;
        }
    }
}
