/*
 * Builds a test server APK for com.example.droid into memory with the debug keystore and then
 * checks it three ways. First, every zip entry outside META-INF has its SHA-1 in MANIFEST.MF.
 * Second, the manifest names and targets the app. Third, the signature file regenerated from the
 * package equals the stored one and verifies. Finally, IsTestServerUpToDate must accept the built
 * server for its own app and reject it for another. The two Read helpers copy one entry into a
 * byte array, one from a ZipArchive and one from an ApkPackage.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Dalrilor.Automation.Android;
using Dalrilor.Automation.Calabash.Android;
using Dalrilor.Common.Android;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Android
{
    /// <summary>
    /// The test server that <see cref="TestServerBuilder"/> makes from the embedded template for an
    /// app, signed with the debug key.
    /// </summary>
    public class TestServerBuilderTests
    {
        [Fact]
        public async Task TheTestServerInstrumentsTheAppAndItsSignatureVerifies()
        {
            Keystore keystore = DefaultKeystore.Open();
            byte[] apk;

            using (var target = new MemoryStream())
            {
                await TestServerBuilder.Build(keystore, "androiddebugkey", "com.example.droid", target, "1.0");
                apk = target.ToArray();
            }

            // Read with the .NET zip: each entry's SHA-1 is the one MANIFEST.MF gives it.
            using (var zip = new ZipArchive(new MemoryStream(apk), ZipArchiveMode.Read))
            {
                string manifest = Encoding.UTF8.GetString(Read(zip, "META-INF/MANIFEST.MF"));

                // Entries under META-INF are skipped. Every other entry must appear as a Name line
                // followed by its Base64 SHA-1 digest, each line ending in CRLF.
                foreach (var entry in zip.Entries.Where(e => !e.FullName.StartsWith("META-INF/", StringComparison.Ordinal)))
                {
                    Assert.Contains($"Name: {entry.FullName}\r\nSHA1-Digest: {Convert.ToBase64String(SHA1.HashData(Read(zip, entry.FullName)))}\r\n", manifest);
                }
            }

            using (var package = new ApkPackage(new MemoryStream(apk), readOnly: true))
            using (var template = new ApkPackage(Dalrilor.Automation.EmbeddedResources.TestServerApk, readOnly: true))
            {
                // The server's package is the app id plus .test, and its single instrumentation
                // targets the app id itself.
                Assert.Equal("com.example.droid.test", package.Manifest.Package);
                Assert.Equal("com.example.droid", package.Manifest.Instrumentation.Single().TargetPackage);
                Assert.Equal("Dalrilor for com.example.droid", package.Manifest.Label);
                Assert.Equal("1.0", package.VersionDisplayName);

                var signer = new JarSigner(package);
                // GenerateSignatureFile rebuilds the .SF text from the package as it now stands,
                // so equality shows the stored ANDROIDD.SF matches the written entries.
                Assert.Equal(signer.GenerateSignatureFile(), Encoding.UTF8.GetString(Read(package, "META-INF/ANDROIDD.SF")));
                signer.VerifySignature("ANDROIDD");

                Assert.True(TestServerBuilder.IsTestServerUpToDate(keystore, "androiddebugkey", "com.example.droid", package, template));
                // The same package is not up to date when asked about a different app id.
                Assert.False(TestServerBuilder.IsTestServerUpToDate(keystore, "androiddebugkey", "com.example.other", package, template));
            }
        }

        private static byte[] Read(ZipArchive zip, string name)
        {
            using (var stream = zip.GetEntry(name).Open())
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        private static byte[] Read(ApkPackage package, string name)
        {
            using (var stream = package.GetEntryStream(name))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
