using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.Devices.iOS.Managed.MuxerMessages;
using Dalrilor.iOS.Instruments.Managed.Afc;
using Dalrilor.iOS.Instruments.Managed.InstallationProxy;
using iOSDevice;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Dalrilor.WebDriver.Tests.iOS
{
    /// <summary>
    /// The project's managed muxer, lockdown and service clients against the usbmuxd stand-in.
    /// </summary>
    public sealed class MuxerStandInTests : IDisposable
    {
        private readonly DeviceStandIn standIn = DeviceStandIn.Start(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly MuxerDeviceClient muxer;

        public MuxerStandInTests()
        {
            this.muxer = new MuxerDeviceClient(true, "127.0.0.1", this.standIn.EndPoint.Port, NullLogger<MuxerDeviceClient>.Instance);
        }

        public void Dispose() => this.standIn.Dispose();

        [Fact]
        public async Task ListDevices_AndConnect_ReachTheDeviceLockdown()
        {
            var device = Assert.Single(await this.muxer.ListDevices(CancellationToken.None));
            Assert.Equal(this.standIn.State.Udid, device.Udid);
            Assert.Equal(ConnectionType.USB, device.ConnectionType);

            using (var lockdown = await LockdownClient.Connect(this.muxer, device, CancellationToken.None))
            {
                Assert.Equal("com.apple.mobile.lockdown", await lockdown.QueryType(CancellationToken.None));
            }

            var refused = await Assert.ThrowsAsync<MuxerException>(() => this.muxer.Connect(device, 1234, CancellationToken.None));
            Assert.Equal(MuxerError.ConnectionRefused, refused.ErrorCode);
            await Assert.ThrowsAsync<Dalrilor.Primitives.DeviceNotFoundException>(() => this.muxer.GetDevice("unknown", CancellationToken.None));
        }

        [Fact]
        public async Task Lockdown_ReadsValuesAndStartsServicesInASession()
        {
            var device = await this.muxer.GetDevice(this.standIn.State.Udid, CancellationToken.None);

            using (var lockdown = await LockdownClient.Connect(this.muxer, device, CancellationToken.None))
            {
                await Assert.ThrowsAsync<Exception>(() => lockdown.StartService("com.apple.afc", CancellationToken.None));

                await lockdown.StartSession(CancellationToken.None);
                Assert.Equal("Stand-in iPhone", await lockdown.GetDeviceName(CancellationToken.None));
                Assert.Equal("14.4", await lockdown.GetProductVersion(CancellationToken.None));
                Assert.Equal(750, await lockdown.GetValue<int>("com.apple.mobile.iTunes", "ScreenWidth", CancellationToken.None));
                Assert.Equal(Dalrilor.Primitives.CpuType.ARM64, await lockdown.GetCpuArchitecture(CancellationToken.None));

                var service = await lockdown.StartService("com.apple.afc", CancellationToken.None);
                Assert.False(service.EnableServiceSSL);
                await Assert.ThrowsAsync<Exception>(() => lockdown.StartService("com.example.none", CancellationToken.None));
                await lockdown.StopSession(CancellationToken.None);
            }
        }

        [Fact]
        public async Task InstallationProxy_BrowsesAndInstallsAnUploadedPackage()
        {
            var device = await this.muxer.GetDevice(this.standIn.State.Udid, CancellationToken.None);
            string ipa = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ipa");
            File.WriteAllBytes(ipa, Ipa("com.example.uploaded", "Uploaded", "3.1"));

            try
            {
                using (var afc = await AfcClient.Create(this.muxer, device, CancellationToken.None))
                {
                    await afc.CreateDirectoryIfRequired("PublicStaging", CancellationToken.None);
                    await afc.UploadFile(ipa, "PublicStaging/com.example.uploaded", null, CancellationToken.None);
                    Assert.Contains("com.example.uploaded", await afc.ReadDirectory("PublicStaging", CancellationToken.None));
                }

                using (var proxy = await InstallationProxyClient.Create(this.muxer, device, CancellationToken.None))
                {
                    var userApps = await proxy.Browse(InstalledApplicationType.User, CancellationToken.None);
                    Assert.Equal(new[] { "com.example.standin" }, userApps.Select(a => a.BundleIdentifier));

                    var percentages = new List<int>();
                    await proxy.Install("PublicStaging/com.example.uploaded", null, new SynchronousProgress(percentages), CancellationToken.None);
                    Assert.Equal(100, percentages.Last());

                    var found = await proxy.GetInstalledApps(new Collection<string> { "com.example.uploaded", "com.example.absent" }, CancellationToken.None);
                    Assert.Equal("3.1", Assert.Single(found).Value.CoreFoundationProperties.BundleVersion);

                    await Assert.ThrowsAsync<InvalidOperationException>(() => proxy.Install("PublicStaging/missing", null, null, CancellationToken.None));
                }
            }
            finally
            {
                File.Delete(ipa);
            }
        }

        private static byte[] Ipa(string bundleId, string executable, string version)
        {
            var info = new NSDictionary { { "CFBundleIdentifier", bundleId }, { "CFBundleExecutable", executable }, { "CFBundleVersion", version } };
            using (var data = new MemoryStream())
            {
                using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
                using (var entry = zip.CreateEntry($"Payload/{executable}.app/Info.plist").Open())
                {
                    entry.Write(Encoding.UTF8.GetBytes(info.ToXmlPropertyList()));
                }

                return data.ToArray();
            }
        }

        private sealed class SynchronousProgress : IProgress<int>
        {
            private readonly List<int> values;

            public SynchronousProgress(List<int> values) => this.values = values;

            public void Report(int value) => this.values.Add(value);
        }
    }
}
