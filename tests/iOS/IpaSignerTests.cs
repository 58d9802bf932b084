using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Dalrilor.Common.Licensing;
using Dalrilor.Common.Zip;
using Dalrilor.iOS;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.CodeSigning;
using Dalrilor.iOS.Mach;
using Dalrilor.Runtime.iOS;
using Dalrilor.Runtime;
using Dalrilor.WebDriver.Controllers;
using Microsoft.AspNetCore.Http;
using Dalrilor.WebDriver.Tests.Apps;
using Xunit;

namespace Dalrilor.WebDriver.Tests.iOS
{
    /// <summary>
    /// Signing an IPA as the sign route does behind its licence check: the orchestrator's
    /// PrepareApp hands the package to the signer of <see cref="IpaSignerFactory"/>.
    /// </summary>
    public class IpaSignerTests
    {
        private const uint CodeLimit = 0x1800;

        [Fact]
        public void SignRoute_AnswersTheLicenceRefusal()
        {
            using (var identity = CreateIdentity("Apple Development: Jane (TEAM123456)"))
            {
                var profile = new MemoryStream();
                ZipArchiveFactory.Create(profile).Dispose();
                using (var package = new DeveloperProfilePackage(profile, "secret", false))
                {
                    package.AddCertificate(identity);
                    package.AddProvisioningProfile(new MemoryStream(CreateSignedProfile(identity)));
                }

                IFormFile Upload(byte[] data, string name) => new FormFile(new MemoryStream(data), 0, data.Length, name, name);
                var controller = new DeveloperCenterController(
                    Fake.Of<IDeveloperProfilePackage>(new Dictionary<string, object>()),
                    Fake.Of<IDeviceProviderFactory>(new Dictionary<string, object>()),
                    Fake.Of<ITestServerStore>(new Dictionary<string, object>()),
                    new LicenseInformation(new string[0]),
                    null,
                    new WidgetClassFactory());

                // No licence validates, so the orchestrator refuses before it signs.
                var error = Assert.Throws<LicenseException>(() => controller.Sign(Upload(profile.ToArray(), "ios.developerprofile"), "secret", Upload(SignableIpa(), "Store.ipa"), null, CancellationToken.None).GetAwaiter().GetResult());
                Assert.Equal("Your license does not allow you to use App for Mobile devices.", error.Message);
            }
        }

        [Fact]
        public void SignAsync_ResignsTheExecutableWithTheIdentityAndProfile()
        {
            using (var identity = CreateIdentity("Apple Development: Jane (TEAM123456)"))
            {
                var profile = new SignedProvisioningProfile(new MemoryStream(CreateSignedProfile(identity))).Profile;
                var settings = new OrchestrationSettings() { Certificate = identity, ProvisioningProfile = profile, RootCertificate = CodeSignSettings.DefaultRootCertificate };
                var stream = new MemoryStream();
                stream.Write(SignableIpa());

                using (var package = (IIpaPackage)new IpaPackageFactory().Open(stream, false))
                {
                    new IpaSignerFactory().Create(settings, new LicenseInformation(new string[0])).SignAsync(package, CancellationToken.None).GetAwaiter().GetResult();
                }

                using (var package = (IIpaPackage)new IpaPackageFactory().Open(stream, true))
                {
                    var license = new LicenseInformation(new string[0]);
                    Assert.Contains("TEAM123456.com.example.store", Encoding.UTF8.GetString(package.GetEntitlements(license)));
                    Assert.Contains("certificate leaf[subject.CN] = \"Apple Development: Jane (TEAM123456)\"", package.GetRequirements(license));
                    Assert.Equal(profile.Uuid, package.EmbeddedProvisioningProfile.Uuid);
                    Assert.NotNull(package.CodeResources);

                    using (var executable = package.OpenExecutable(EntryOpenOptions.Read))
                    {
                        var image = new MemoryStream();
                        executable.CopyTo(image);
                        var mach = new MachObject(image, 0);
                        mach.ReadHeader();
                        var signer = new CodeSigner(package, mach, license);
                        signer.ReadSignature();
                        var directory = signer.GetDirectory(CodeSlotNumber.CodeDirectory);

                        // The team, the page hashes and the CMS signature over the directory match.
                        Assert.Equal("TEAM123456", directory.TeamIdentifier);
                        Assert.Equal(SHA256.HashData(image.ToArray().Take(4096).ToArray()), directory.ExtractApplicationHash(0));
                        Assert.Equal(identity.Thumbprint, signer.GetSignerCertificate(0).Thumbprint);
                        Assert.Equal(SHA256.HashData(signer.GetBlob(CodeSlotNumber.EntitlementSlot)), directory.ExtractHash(CodeSlotNumber.EntitlementSlot));
                        var cms = new SignedCms(new ContentInfo(signer.GetBlob(CodeSlotNumber.CodeDirectory)), true);
                        cms.Decode(signer.GetBlob(CodeSlotNumber.BlobWrapper).Skip(8).ToArray());
                        cms.CheckSignature(true);
                    }
                }
            }
        }

        [Fact]
        public void SignAsync_RefusesEntitlementsTheProfileDoesNotGrant()
        {
            using (var identity = CreateIdentity("Apple Development: Jane (TEAM123456)"))
            {
                var profile = new SignedProvisioningProfile(new MemoryStream(CreateSignedProfile(identity))).Profile;
                var settings = new OrchestrationSettings() { Certificate = identity, ProvisioningProfile = profile };
                var stream = new MemoryStream();
                stream.Write(SignableIpa("<key>com.apple.developer.icloud-services</key><array/>"));

                using (var package = (IIpaPackage)new IpaPackageFactory().Open(stream, false))
                {
                    var error = Assert.Throws<EntitlementsException>(() => new IpaSigner(settings, null).SignAsync(package, CancellationToken.None).GetAwaiter().GetResult());
                    Assert.Equal("com.apple.developer.icloud-services", Assert.Single(error.MissingKeys));
                }
            }
        }

        internal static X509Certificate2 CreateIdentity(string commonName)
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + commonName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    return new X509Certificate2(certificate.Export(X509ContentType.Pkcs12, "p"), "p", X509KeyStorageFlags.Exportable);
                }
            }
        }

        internal static byte[] CreateSignedProfile(X509Certificate2 certificate, string entitlements = null, string device = "0123456789abcdef0123456789abcdef01234567")
        {
            entitlements = entitlements ?? "<key>application-identifier</key><string>TEAM123456.*</string><key>get-task-allow</key><true/>" +
                "<key>com.apple.developer.team-identifier</key><string>TEAM123456</string><key>keychain-access-groups</key><array><string>TEAM123456.*</string></array>";
            var xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" +
                "<key>AppIDName</key><string>Wildcard</string><key>CreationDate</key><date>2024-01-01T00:00:00Z</date>" +
                "<key>DeveloperCertificates</key><array><data>" + Convert.ToBase64String(certificate.RawData) + "</data></array>" +
                "<key>Entitlements</key><dict>" + entitlements + "</dict>" +
                "<key>ExpirationDate</key><date>2099-01-01T00:00:00Z</date><key>Name</key><string>Wildcard Profile</string>" +
                "<key>ProvisionedDevices</key><array><string>" + device + "</string></array>" +
                "<key>TeamIdentifier</key><array><string>TEAM123456</string></array><key>TeamName</key><string>Team</string>" +
                "<key>TimeToLive</key><integer>366</integer><key>UUID</key><string>6A1D3C2B-8E4F-4B7A-9C0D-1E2F3A4B5C6D</string>" +
                "<key>Version</key><integer>1</integer></dict></plist>";
            var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(xml)), false);
            cms.ComputeSignature(new CmsSigner(certificate));
            return cms.Encode();
        }

        /// <summary>
        /// The store IPA with an executable signed ad hoc: two code pages, a SHA-256 code
        /// directory, the designated requirement identifier "com.example.store" and certificate
        /// leaf[subject.CN] = "Old Signer", and entitlements.
        /// </summary>
        internal static byte[] SignableIpa(string extraEntitlements = "")
        {
            using (var source = new MemoryStream(TestPackages.Ipa()))
            using (var target = new MemoryStream())
            {
                source.CopyTo(target);
                using (var zip = new System.IO.Compression.ZipArchive(target, System.IO.Compression.ZipArchiveMode.Update, true))
                {
                    zip.GetEntry("Payload/Store.app/Store").Delete();
                    using (var entry = zip.CreateEntry("Payload/Store.app/Store").Open())
                    {
                        entry.Write(SignableMachO(extraEntitlements));
                    }
                }

                return target.ToArray();
            }
        }

        private static byte[] SignableMachO(string extraEntitlements)
        {
            byte[] Data(string value) => Be((uint)value.Length).Concat(Encoding.ASCII.GetBytes(value)).Concat(new byte[(4 - (value.Length % 4)) % 4]).ToArray();
            byte[] expression = Be(6, 2).Concat(Data("com.example.store")).Concat(Be(11, 0)).Concat(Data("subject.CN")).Concat(Be(1)).Concat(Data("Old Signer")).ToArray();
            byte[] requirement = Be(0xfade0c00, (uint)(12 + expression.Length), 1).Concat(expression).ToArray();
            byte[] requirements = Be(0xfade0c01, (uint)(20 + requirement.Length), 1, 3, 20).Concat(requirement).ToArray();
            byte[] plist = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" +
                "<key>application-identifier</key><string>OLDTEAM.com.example.store</string><key>get-task-allow</key><true/>" + extraEntitlements + "</dict></plist>");
            byte[] entitlements = Be(0xfade7171, (uint)(8 + plist.Length)).Concat(plist).ToArray();
            byte[] ident = Encoding.ASCII.GetBytes("com.example.store\0");
            uint hashOffset = (uint)(88 + ident.Length + (5 * 32));
            byte[] directory = Be(0xfade0c02, hashOffset + 64, 0x20400, 2, hashOffset, 88, 5, 2, CodeLimit).Concat(new byte[] { 32, 2, 0, 12 })
                .Concat(Be(0, 0, 0, 0, 0, CodeLimit, 0, 0, 0, 0x1000, 0, 0)).Concat(ident).Concat(new byte[(5 * 32) + 64]).ToArray();
            byte[][] blobs = { directory, requirements, entitlements };
            uint[] slots = { 0, 2, 5 };
            uint offset = 12 + (8 * 3);
            var index = Be(0xfade0cc0, (uint)(offset + blobs.Sum(b => b.Length)), 3).ToList();
            for (int i = 0; i < 3; i++)
            {
                index.AddRange(Be(slots[i], offset));
                offset += (uint)blobs[i].Length;
            }

            byte[] signature = index.Concat(blobs.SelectMany(b => b)).ToArray();
            byte[] Segment(string name, ulong fileOffset, ulong size) => Le(0x19, 72).Concat(Encoding.ASCII.GetBytes(name.PadRight(16, '\0')))
                .Concat(Le64(fileOffset, size, fileOffset, size)).Concat(Le(5, 5, 0, 0)).ToArray();
            byte[] commands = Segment("__TEXT", 0, CodeLimit).Concat(Segment("__LINKEDIT", CodeLimit, (ulong)signature.Length)).Concat(Le(0x1d, 16, CodeLimit, (uint)signature.Length)).ToArray();
            byte[] header = Le(0xfeedfacf, 0x0100000c, 0, 2, 3, (uint)commands.Length, 0, 0);
            byte[] image = new byte[CodeLimit + signature.Length];
            header.Concat(commands).ToArray().CopyTo(image, 0);
            Encoding.ASCII.GetBytes("code of the app").CopyTo(image, 0x1000);
            signature.CopyTo(image, CodeLimit);
            return image;
        }

        private static byte[] Le(params uint[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        private static byte[] Le64(params ulong[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

        private static byte[] Be(params uint[] values) => values.SelectMany(v => BitConverter.GetBytes(v).Reverse()).ToArray();
    }
}
