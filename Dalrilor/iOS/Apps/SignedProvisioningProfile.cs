using Dalrilor.Common.Crypto;
using System;
using System.IO;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents a signed IOS provisioning profile file that allows the user to install and
    /// run an app that has been developed but not yet published to the App Store.
    /// </summary>
    public class SignedProvisioningProfile
    {
        private byte[] data;
        private byte[] signedData;

        /// <summary>
        /// Initializes a new instance of the <see cref="SignedProvisioningProfile"/> class
        /// using the contents of the specified file.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> describing a signed provisioning profile file.
        /// </param>
        public SignedProvisioningProfile(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Seekable streams are rewound so the whole file is read regardless of the caller's
            // position. Non-seekable streams are read from where they are.
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);

                // Data holds the file bytes exactly as read, before the signer runs.
                this.data = memoryStream.ToArray();
                // CopyTo leaves the position at the end, and the signer must read from the start.
                memoryStream.Position = 0;

                ISigner signer = new BouncyCastleSigner();
                using (var signedStream = signer.GetSignedData(memoryStream))
                {
                    using (var signedMemoryStream = new MemoryStream())
                    {
                        signedStream.CopyTo(signedMemoryStream);
                        // ProvisioningProfile parses from the current position. ToArray above does
                        // not depend on position.
                        signedMemoryStream.Position = 0;

                        this.signedData = signedMemoryStream.ToArray();

                        this.Profile = new ProvisioningProfile(signedMemoryStream);
                        // The profile keeps the complete original file bytes, not the content
                        // returned by the signer.
                        this.Profile.SignedProfileData = this.data;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the unsigned equivalent of this provisioning profile.
        /// </summary>
        public byte[] Data
        {
            get { return this.data; }
        }

        /// <summary>
        /// Gets the signed equivalent of this provisioning profile.
        /// </summary>
        public byte[] SignedData
        {
            get { return this.signedData; }
        }

        /// <summary>
        /// Gets the <see cref="ProvisioningProfile"/> for this signed provisioning profile.
        /// </summary>
        public ProvisioningProfile Profile { get; protected set; }

        /// <summary>
        /// Parses a signed provisioning profile file.
        /// </summary>
        /// <param name="path">
        /// The path to the <c>.mobileprovision</c> file.
        /// </param>
        /// <returns>
        /// A <see cref="SignedProvisioningProfile"/>.
        /// </returns>
        public static SignedProvisioningProfile Open(string path)
        {
            // The stream only needs to live through the constructor, which copies everything into
            // arrays.
            using (var stream = File.OpenRead(path))
            {
                return new SignedProvisioningProfile(stream);
            }
        }

        /// <summary>
        /// Opens a stream which allows the caller to read the (unsigned) contents of the
        /// provisioning profile.
        /// </summary>
        /// <returns>
        /// A <see cref="MemoryStream"/> which allows the caller to read the contents of the
        /// provisioning profile.
        /// </returns>
        public MemoryStream OpenStream()
        {
            // Wraps the same array without copying. The stream is not writable, so the stored
            // bytes cannot change through it.
            return new MemoryStream(this.data, false);
        }

        public override string ToString()
        {
            return this.Profile?.ToString();
        }
    }
}
