using Dalrilor.Common;
using Dalrilor.Devices.Android;
using Dalrilor.Primitives;
using Dalrilor.Stubs.AndroidDevice;
using SharpAdbClient;
using SharpAdbClient.DeviceCommands;
using SharpAdbClient.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Android
{
    /// <summary>
    /// The project's adb client and Android device provider against the adb stand-in, started in
    /// the test on a free loopback port.
    /// </summary>
    public sealed class AdbStandInTests : IDisposable
    {
        /// <summary>
        /// Port 0 leaves the choice of a free loopback port to the host, and the constructor reads
        /// the chosen port back from Port.
        /// </summary>
        private readonly AdbHost host = new AdbHost(0, new StandInDevice("standin-test"));

        private readonly AndroidDebugBridgeClient adb;

        public AdbStandInTests()
        {
            var settings = Fake.Of<ISettings>(new Dictionary<string, object>());
            // The settings come from an empty fake, so the client sees no settings.
            this.adb = new AndroidDebugBridgeClient(new DnsEndPoint("127.0.0.1", this.host.Port), settings) { ClientOnly = true };
        }

        public void Dispose()
        {
            // The client is disposed before the host, so its connections close while the host is
            // still listening.
            this.adb.Dispose();
            this.host.Dispose();
        }

        [Fact]
        public void DevicesAndShell()
        {
            // Single also asserts that the host reports exactly one device.
            DeviceData device = this.adb.GetDevices().Single();
            Assert.Equal("standin-test", device.Serial);
            Assert.Equal(SharpAdbClient.DeviceState.Online, device.State);

            Dictionary<string, string> properties = device.GetProperties(this.adb.Client);
            Assert.Equal("x86_64", properties["ro.product.cpu.abi"]);
            Assert.Equal("/sdcard", device.GetEnvironmentVariables(this.adb.Client)["EXTERNAL_STORAGE"]);
        }

        [Fact]
        public void InstallAddsThePushedPackage()
        {
            DeviceData device = this.adb.GetDevices().Single();

            using (var sync = this.adb.SyncServiceFactory(device))
            {
                // The file has to be on the device before the remote install below can find it;
                // 420 is octal 0644.
                sync.Push(new MemoryStream(new byte[] { 1, 2, 3 }), "/data/local/tmp/com.example.app.apk", 420, DateTime.Now, null, CancellationToken.None);
            }

            device.InstallRemotePackageUnsafe(new Version(11, 0), this.adb.Client, "/data/local/tmp/com.example.app.apk", false);
            // The test expects the package to be registered under the pushed file's base name.
            Assert.True(device.IsPackageInstalled(this.adb, "com.example.app"));
        }

        [Fact]
        public void InstallOfAMissingFileFails()
        {
            DeviceData device = this.adb.GetDevices().Single();

            // Nothing was pushed to this path, so the install has to fail and must not leave a
            // package behind.
            Assert.Throws<PackageInstallationException>(() => device.InstallRemotePackageUnsafe(new Version(11, 0), this.adb.Client, "/data/local/tmp/missing.apk", false));
            Assert.False(device.IsPackageInstalled(this.adb, "missing"));
        }

        [Fact]
        public void ForwardReachesTheDevicePortAndIsRemoved()
        {
            DeviceData device = this.adb.GetDevices().Single();
            var target = new TcpListener(IPAddress.Loopback, 0);
            target.Start();

            try
            {
                int devicePort = ((IPEndPoint)target.LocalEndpoint).Port;
                // "tcp:0" asks for any free local port, and the port that was actually bound comes
                // back as the result.
                int localPort = this.adb.Client.CreateForward(device, "tcp:0", $"tcp:{devicePort}", true);

                Assert.Contains(this.adb.Client.ListForward(device), f => f.LocalSpec.Port == localPort && f.Remote == $"tcp:{devicePort}");

                // Connecting to the local port makes the forward open its own connection to the
                // listener, which AcceptTcpClient then picks up.
                using (var client = new TcpClient("127.0.0.1", localPort))
                using (var accepted = target.AcceptTcpClient())
                {
                    client.GetStream().Write(Encoding.ASCII.GetBytes("ping"));
                    byte[] received = new byte[4];
                    // ReadExactly waits for all four bytes, since a single read may return fewer.
                    accepted.GetStream().ReadExactly(received, 0, 4);
                    Assert.Equal("ping", Encoding.ASCII.GetString(received));
                }

                this.adb.Client.RemoveForward(device, localPort);
                Assert.Empty(this.adb.Client.ListForward(device));
                // A second removal of the same forward has to fail, not pass silently.
                Assert.Throws<AdbException>(() => this.adb.Client.RemoveForward(device, localPort));
            }
            finally
            {
                // The listener is stopped even when an assertion above throws.
                target.Stop();
            }
        }

        [Fact]
        public void ProviderListsTheDeviceAndPushesAndPullsFiles()
        {
            var settings = Fake.Of<ISettings>(new Dictionary<string, object>());

            using (var provider = new LocalDeviceProvider(this.adb, settings))
            {
                IDevice device = provider.Devices.Single();

                Assert.Equal("standin-test", device.SerialNumber);
                Assert.Equal(Dalrilor.Primitives.DeviceState.Ready, device.State);
                Assert.Equal(CpuType.x86_64 | CpuType.x86_32, device.Configuration.CpuType);
                Assert.Equal(MobileOperatingSystem.Android, device.Configuration.OperatingSystem);
                Assert.Equal(360, device.Resolution.Width);

                // The target directory was never created in this test, so the push also checks
                // that missing parents are not an obstacle.
                provider.PushFile(device, new MemoryStream(Encoding.UTF8.GetBytes("hello device")), "/data/local/tmp/dalrilor/hello.txt", 420);

                Assert.True(provider.FileExists(device, "/data/local/tmp/dalrilor/hello.txt"));
                Assert.Equal("hello device", provider.GetFileContents(device, "/data/local/tmp/dalrilor/hello.txt"));
                Assert.False(provider.FileExists(device, "/data/local/tmp/dalrilor/other.txt"));
            }
        }
    }
}
