using System;
using System.Collections.Generic;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.XcuiTest;
using Xunit;

namespace Dalrilor.WebDriver.Tests.iOS
{
    public class KeyedArchiveTests
    {
        [Fact]
        public void TestConfiguration_RoundTripsThroughTheKeyedArchive()
        {
            var session = Guid.NewGuid();
            var configuration = new XctestConfiguration(XctestConfigurationFormat.Version2)
            {
                SessionIdentifier = session,
                TestBundleURL = new Uri("file:///private/var/containers/Bundle/Application/A/Runner.app/PlugIns/Runner.xctest"),
                ProductModuleName = "Runner",
            };

            var archived = NSKeyedArchiver.FromObject(configuration, null, NSKeyedArchiveOrder.Default);
            var read = new XctestConfiguration((Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(archived));

            Assert.Equal(session, read.SessionIdentifier);
            Assert.Equal(configuration.TestBundleURL, read.TestBundleURL);
            Assert.Equal("Runner", read.ProductModuleName);
        }
    }
}
