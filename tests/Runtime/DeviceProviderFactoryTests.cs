/*
 * Tests DeviceProviderFactory over three fake providers with one device each, one provider being
 * listed in the settings' DisabledDeviceProviders. Providers and settings are Fake interface
 * proxies that answer only the members named in their dictionaries. The disabled provider and its
 * device are expected to be absent from every lookup, and an unknown provider to yield null or an
 * ArgumentException as the flag asks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dalrilor.Common;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Runtime
{
    public class DeviceProviderFactoryTests
    {
        /// <summary>
        /// New GUIDs on each run; only their distinctness matters.
        /// </summary>
        private static readonly Guid AndroidId = Guid.NewGuid(), IosId = Guid.NewGuid(), DisabledId = Guid.NewGuid();

        private static IDeviceProvider Provider(Guid id, string deviceId)
        {
            // The device records its provider's id and uses the same string as both unique id and
            // serial number.
            var devices = new ObservableCollection<IDevice> { new Device { ProviderId = id, UniqueId = deviceId, SerialNumber = deviceId } };
            return Fake.Of<IDeviceProvider>(new Dictionary<string, object> { ["Id"] = id, ["Devices"] = devices });
        }

        private static DeviceProviderFactory CreateFactory()
        {
            var settings = Fake.Of<ISettings>(new Dictionary<string, object> { ["DisabledDeviceProviders"] = new[] { DisabledId } });
            return new DeviceProviderFactory(new[] { Provider(AndroidId, "emulator-5554"), Provider(IosId, "ios-udid"), Provider(DisabledId, "hidden") }, settings);
        }

        [Fact]
        public void FindsProvidersAndDevicesOfTheEnabledProvidersOnly()
        {
            var factory = CreateFactory();

            // Providers keep the order given to the constructor, with the disabled one left out.
            Assert.Equal(new[] { AndroidId, IosId }, factory.Providers.Select(p => p.Id));
            Assert.Equal(new[] { "emulator-5554", "ios-udid" }, factory.Devices.Select(d => d.UniqueId));

            var device = factory.GetDeviceByUniqueId("ios-udid");
            Assert.Same(device, factory.GetDevice(IosId, "ios-udid"));
            Assert.Equal(IosId, factory.GetProvider(device).Id);

            // A device is looked up only under its own provider, and a disabled provider has none.
            Assert.Null(factory.GetDevice(AndroidId, "ios-udid"));
            // "hidden" belongs to the disabled provider, so it cannot be found by unique id.
            Assert.Null(factory.GetDeviceByUniqueId("hidden"));
        }

        [Fact]
        public void AnUnknownProviderIsNullOrAnErrorAsAsked()
        {
            var factory = CreateFactory();

            // Passing false asks for null instead of an error; the one-argument call below is
            // expected to throw.
            Assert.Null(factory.GetProvider(DisabledId, false));
            Assert.Null(factory.GetProvider((Guid?)null, false));
            Assert.Null(factory.GetDevice(DisabledId, "hidden"));
            Assert.Throws<ArgumentException>(() => factory.GetProvider(DisabledId));
            // A device whose ProviderId matches no provider throws when true is passed.
            Assert.Throws<ArgumentException>(() => factory.GetProvider(new Device { ProviderId = Guid.NewGuid() }, true));
        }
    }
}
