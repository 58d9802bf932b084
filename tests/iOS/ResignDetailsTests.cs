using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Dalrilor.Common;
using Dalrilor.Common.AppPackages;
using Dalrilor.Common.Licensing;
using Dalrilor.Common.Zip;
using Dalrilor.Devices.iOS;
using Dalrilor.iOS.Apps;
using Dalrilor.Runtime;
using Dalrilor.Runtime.ApplicationStorage;
using Dalrilor.WebDriver.Controllers;
using Dalrilor.WebDriver.Models;
using iOSDevice;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Dalrilor.WebDriver.Tests.iOS
{
    /// <summary>
    /// POST wd/hub/dalrilor/resignDetails for an IPA in the store and the stand-in device that
    /// the iOS provider lists through the usbmuxd stand-in.
    /// </summary>
    [Collection("usbmuxd stand-in")]
    public class ResignDetailsTests
    {
        [Fact]
        public async Task ResignDetails_SelectTheIdentityAndTheProfileThatListsTheDevice()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var settings = Fake.Of<ISettings>(new Dictionary<string, object> { ["UsbMuxerHost"] = "127.0.0.1", ["DisabledDeviceProviders"] = new Guid[0] });

            using (var standIn = DeviceStandIn.Start(new IPEndPoint(IPAddress.Loopback, DeviceStandIn.DefaultPort)))
            using (var provider = new DeviceProvider(settings, NullLoggerFactory.Instance))
            using (var identity = IpaSignerTests.CreateIdentity("Apple Development: Jane (TEAM123456)"))
            using (var profiles = new MemoryStream())
            {
                ZipArchiveFactory.Create(profiles).Dispose();
                var developerProfile = new DeveloperProfilePackage(profiles, "secret", false);
                developerProfile.AddCertificate(identity);
                var profile = developerProfile.AddProvisioningProfile(new MemoryStream(IpaSignerTests.CreateSignedProfile(identity, device: standIn.State.Udid)));
                var store = new ApplicationStore(folder, new AppPackageFactory(new IOsAppPackageFactory[] { new IpaPackageFactory() }));
                await store.AddAsync(new MemoryStream(IpaSignerTests.SignableIpa()), "Store.ipa");
                var controller = new AppController(store, new DeviceProviderFactory(new IDeviceProvider[] { provider }, settings), developerProfile, new LicenseInformation(new string[0]), new IpaPackageFactory(), settings);

                var context = await controller.GetResignDetails(new CreateSessionRequest() { DesiredCapabilities = new Capabilities() { DeviceId = standIn.State.Udid, AppId = "com.example.store" } });

                Assert.Equal(standIn.State.Udid, context.TargetDeviceId);
                Assert.Equal(identity.Thumbprint, context.SelectedCertificate.Thumbprint);
                Assert.Equal(profile.Uuid, context.SelectedProvisioningProfile.Uuid);
                Directory.Delete(folder, true);
            }
        }
    }
}
