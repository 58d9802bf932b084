using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Claunia.PropertyList;
using Dalrilor.Common.Licensing;
using Dalrilor.Common.Zip;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.Mach;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Signs an IPA package with the identity and the provisioning profile of a
    /// <see cref="CodeSignSettings"/>: the profile is embedded, the optional library of the
    /// settings is added, the resources are sealed in <c>_CodeSignature/CodeResources</c>, and the
    /// signed libraries and the executable are re-signed with <see cref="MachSigner"/>.
    /// </summary>
    public class IpaSigner : IIpaSigner
    {
        /// <summary>
        /// The name under which the library of <see cref="CodeSignSettings.Dylib"/> is added to the app.
        /// </summary>
        public const string DylibFileName = "Frameworks/libDalrilor.dylib";

        private readonly CodeSignSettings settings;
        private readonly LicenseInformation license;

        /// <summary>
        /// Initializes a new instance of the <see cref="IpaSigner"/> class.
        /// </summary>
        /// <param name="settings">
        /// The identity, profile and options to sign with.
        /// </param>
        /// <param name="license">
        /// Information about the product license.
        /// </param>
        public IpaSigner(CodeSignSettings settings, LicenseInformation license)
        {
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.license = license;
        }

        /// <inheritdoc/>
        public Task SignAsync(IIpaPackage package, CancellationToken cancellationToken)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            if (this.settings.NoSign)
            {
                return Task.CompletedTask;
            }

            if (this.settings.Certificate == null || this.settings.ProvisioningProfile == null)
            {
                throw new InvalidOperationException("A certificate and a provisioning profile are required to sign an application.");
            }

            return Task.Run(() => this.Sign(package, cancellationToken), cancellationToken);
        }

        private static byte[] Hash(HashAlgorithm algorithm, IIpaPackage package, string fileName)
        {
            using (var stream = package.OpenFile(fileName, EntryOpenOptions.Read))
            {
                return algorithm.ComputeHash(stream);
            }
        }

        private void Sign(IIpaPackage package, CancellationToken cancellationToken)
        {
            if (this.settings.ProvisioningProfile.SignedProfileData != null)
            {
                package.WriteFile(SpecialFile.ProvisioningProfile, new MemoryStream(this.settings.ProvisioningProfile.SignedProfileData));
            }

            if (this.settings.Dylib != null)
            {
                var dylib = new MemoryStream();
                this.settings.Dylib.CopyTo(dylib);
                dylib.Position = 0;
                package.WriteFile(DylibFileName, dylib);
            }

            string executable = package.GetFileName(SpecialFile.Executable);

            // Libraries are signed before the seal, because the seal holds their hashes.
            foreach (var library in package.GetFileNames().Where(f => f.EndsWith(".dylib", StringComparison.Ordinal)).ToArray())
            {
                cancellationToken.ThrowIfCancellationRequested();
                this.SignMach(package, library, new MachSigner(this.settings, null, true, this.license));
            }

            this.WriteCodeResources(package, executable);
            cancellationToken.ThrowIfCancellationRequested();
            this.SignMach(package, executable, new MachSigner(this.settings, package, this.license));
        }

        private void SignMach(IIpaPackage package, string fileName, MachSigner signer)
        {
            var image = new MemoryStream();

            using (var stream = package.OpenFile(fileName, EntryOpenOptions.Read))
            {
                stream.CopyTo(image);
            }

            bool signed = false;
            MachFatObject.ApplyOnMachs(
                image,
                (arch, mach) =>
                {
                    // Only code that is signed already is re-signed.
                    mach.ReadHeader();
                    if (mach.CodeSignature.HasValue)
                    {
                        signer.Pass1Sign(mach);
                        signer.Pass2Sign(mach);
                        signed = true;
                    }

                    return signed;
                });

            if (signed)
            {
                image.Position = 0;
                package.WriteFile(fileName, image);
            }
        }

        /// <summary>
        /// Writes the resource seal: the SHA-1 (<c>files</c>) and the SHA-1 and SHA-256
        /// (<c>files2</c>) hashes of every file of the app but the executable and the signature
        /// folder.
        /// </summary>
        private void WriteCodeResources(IIpaPackage package, string executable)
        {
            var files = new NSDictionary();
            var files2 = new NSDictionary();

            using (var sha1 = SHA1.Create())
            using (var sha256 = SHA256.Create())
            {
                foreach (var file in package.GetFileNames().Where(f => f != executable && !f.StartsWith("_CodeSignature/", StringComparison.Ordinal)).OrderBy(f => f, StringComparer.Ordinal))
                {
                    byte[] hash = Hash(sha1, package, file);
                    files.Add(file, new NSData(hash));

                    if (file != "Info.plist" && file != "PkgInfo")
                    {
                        files2.Add(file, new NSDictionary() { { "hash", new NSData(hash) }, { "hash2", new NSData(Hash(sha256, package, file)) } });
                    }
                }
            }

            var seal = new NSDictionary()
            {
                { "files", files },
                { "files2", files2 },
                { "rules", new NSDictionary() { { "^.*", true } } },
                { "rules2", new NSDictionary() { { "^.*", true } } },
            };

            var data = new MemoryStream();
            PropertyListParser.SaveAsXml(seal, data);
            data.Position = 0;
            package.WriteFile(SpecialFile.CodeResources, data);
        }
    }
}
