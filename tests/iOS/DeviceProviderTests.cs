using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Automation.Calabash.iOS;
using Dalrilor.Common;
using Dalrilor.Common.Licensing;
using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.Devices.iOS.XcuiTest;
using Dalrilor.iOS;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.CodeSigning;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.iOS;
using Dalrilor.WebDriver.Interpreters.Interpreters;
using Dalrilor.WebDriver.Models;
using iOSDevice;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Dalrilor.WebDriver.Tests.iOS
{
    /// <summary>
    /// The iOS provider against the usbmuxd stand-in on its default port: the device list goes
    /// through libimobiledevice, the services through the managed muxer client.
    /// </summary>
    [Collection("usbmuxd stand-in")]
    public class DeviceProviderTests
    {
        [Fact]
        public async Task Provider_ListsTheDevice_AndCopiesAnInstalledApp()
        {
            Assert.True(DeviceProvider.LibraryFound);

            using (var standIn = DeviceStandIn.Start(new IPEndPoint(IPAddress.Loopback, DeviceStandIn.DefaultPort)))
            using (var provider = new DeviceProvider(Fake.Of<ISettings>(new Dictionary<string, object> { ["UsbMuxerHost"] = "127.0.0.1" }), NullLoggerFactory.Instance))
            {
                var device = Assert.Single(provider.Devices);
                Assert.Equal(("Stand-in iPhone", standIn.State.Udid, Dalrilor.Primitives.DeviceState.Connected, "14.4"), (device.Name, device.UniqueId, device.State, device.Configuration.OperatingSystemVersion.ToString()));
                Assert.Equal(750, device.Resolution.Width);

                var app = (await provider.GetInstalledApplications(device, CancellationToken.None)).Single();
                using (var copy = new MemoryStream())
                {
                    await provider.GetInstalledApplication(device, app, copy, null, CancellationToken.None);
                    using (var zip = new ZipArchive(new MemoryStream(copy.ToArray())))
                    {
                        Assert.Contains(zip.Entries, e => e.FullName == "Payload/StandIn.app/Info.plist");
                    }
                }

                Assert.DoesNotContain(standIn.State.Files.Keys, k => k.StartsWith("ApplicationArchives/", StringComparison.Ordinal));
            }
        }

        [Fact]
        public async Task DeviceAutomationEndPoint_ReachesTheAgent_WhichTheDeviceInterpreterFindsAndClicksThrough()
        {
            string store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(store);
            var settings = Fake.Of<ISettings>(new Dictionary<string, object> { ["UsbMuxerHost"] = "127.0.0.1", ["XcuiTestPlanTimeout"] = 30 });
            using (var standIn = DeviceStandIn.Start(new IPEndPoint(IPAddress.Loopback, DeviceStandIn.DefaultPort)))
            using (var provider = new DeviceProvider(settings, NullLoggerFactory.Instance))
            using (var identity = IpaSignerTests.CreateIdentity("Apple Development: Jane (TEAM123456)"))
            {
                var device = Assert.Single(provider.Devices);
                Assert.False(provider.IsPortOpen(device, DeviceAgent.Port));

                // The steps behind the licence check of the orchestrator's LaunchDeviceAgent: the installer
                // signs and installs the agent, then launches it through XcuiTester (testmanagerd and instruments).
                var ipas = new IpaPackageFactory();
                var managedContext = new ManagedContext(NullLoggerFactory.Instance) { ForceTcp = true, MuxerHost = "127.0.0.1" };
                var installer = new DeviceAgentInstaller(new TestServerStore(store), new WebDriverAgentBuilder(ipas), Fake.Of<IDeveloperProfilePackage>(new Dictionary<string, object>()), managedContext, ipas, new IpaSignerFactory(), settings, new LicenseInformation(new string[0]));
                var profile = new SignedProvisioningProfile(new MemoryStream(IpaSignerTests.CreateSignedProfile(identity, device: standIn.State.Udid))).Profile;
                var signing = new OrchestrationSettings { DeviceAgentCertificate = identity, DeviceAgentProvisioningProfile = profile, RootCertificate = CodeSignSettings.DefaultRootCertificate };
                await installer.InstallDeviceAgent(device, provider, signing, null, CancellationToken.None);
                Assert.Contains(XcuiTester.WebDriverAgentXcuiTestBundle, standIn.State.Apps.Keys);

                await installer.LaunchWebDriverAgent(device, provider, null, true, CancellationToken.None);
                Assert.True(provider.IsPortOpen(device, DeviceAgent.Port));

                var endPoint = await provider.GetDeviceAutomationEndPoint(device, CancellationToken.None);
                using (var interpreter = new SeleniumInterpreter(endPoint, MobileOperatingSystem.iOS))
                {
                    var ok = await interpreter.Element(new ElementRequest { Using = LocatorStrategy.XPath, Value = "//XCUIElementTypeButton[@name='OK']" }, CancellationToken.None);
                    await interpreter.Click(ok.Element, CancellationToken.None);

                    var status = await interpreter.Element(new ElementRequest { Using = LocatorStrategy.Id, Value = "status" }, CancellationToken.None);
                    Assert.Equal("OK tapped", await interpreter.GetText(status.Element, CancellationToken.None));
                    Assert.Equal(standIn.Agent.SessionId, (await interpreter.GetSessionId(CancellationToken.None)));
                }
            }

            Directory.Delete(store, true);
        }

        [Fact]
        public async Task NativeDriver_ReachesTheTestServerOfTheAppInstrumentsLaunched_OnTheForwardedPort_AndFindsAndTapsThroughTheInterpreter()
        {
            using (var standIn = DeviceStandIn.Start(new IPEndPoint(IPAddress.Loopback, DeviceStandIn.DefaultPort)))
            using (var provider = new DeviceProvider(Fake.Of<ISettings>(new Dictionary<string, object> { ["UsbMuxerHost"] = "127.0.0.1" }), NullLoggerFactory.Instance))
            {
                var device = Assert.Single(provider.Devices);

                // The app is launched through the instruments process control service; once it runs its test server answers.
                var app = (await provider.GetInstalledApplications(device, CancellationToken.None)).Single();
                Assert.False(provider.IsPortOpen(device, TestServer.Port));
                Assert.True(await provider.StartApp(device, app.AppId, null, CancellationToken.None) > 0);
                Assert.True(provider.IsPortOpen(device, TestServer.Port));
                var providers = Fake.Of<IDeviceProviderFactory>(new Dictionary<string, object>());
                var widgets = new WidgetClassFactory();
                var orchestrator = new Dalrilor.Automation.Calabash.iOS.Orchestrator(new Dalrilor.Common.Licensing.LicenseInformation(new string[0]), null, providers, null, widgets, null);

                // As LaunchApp does once the app runs: forward the test server's port.
                var endPoints = new EndPointDetails { { EndPointType.Native, await provider.StartPortForwarding(device, Dalrilor.Automation.Calabash.iOS.Orchestrator.TestServerPort) } };
                var driver = orchestrator.CreateAutomationDriver(new RunApplicationDetails { ApplicationType = ApplicationType.NativeApp, EndPoints = endPoints }, CancellationToken.None);
                var strategies = new Dalrilor.WebDriver.Strategies.StrategyFactory(new Dalrilor.WebDriver.Strategies.IStrategy[] { new Dalrilor.WebDriver.Strategies.XPathStrategy() });
                var interpreter = new Dalrilor.WebDriver.Interpreters.AutomationDriverInterpreter(new Dalrilor.Runtime.TestExecution.Player(device, driver, providers), strategies, widgets);

                var ok = await interpreter.Element(new ElementRequest { Using = LocatorStrategy.XPath, Value = "//UIButton[@marked='OK']" }, CancellationToken.None);
                await interpreter.Click(ok.Element, CancellationToken.None);

                var status = await interpreter.Element(new ElementRequest { Using = LocatorStrategy.XPath, Value = "//UILabel[@marked='status']" }, CancellationToken.None);
                Assert.Equal("OK tapped", await interpreter.GetText(status.Element, CancellationToken.None));
            }
        }
    }
}
