/*
 * Builds a Status from an empty licence, an empty temporary developer disk directory and no
 * orchestrators. It checks for no expiry, no licence errors, a non-empty computer ID, an Android
 * fingerprint of forty uppercase hex digits and no test server versions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrilor.Common;
using Dalrilor.Common.Licensing;
using Dalrilor.Runtime;
using Dalrilor.WebDriver.Models;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Sessions
{
    public class StatusTests
    {
        [Fact]
        public void TheStatusReportsNoLicenceAndTheDebugKeyFingerprint()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var settings = Fake.Of<ISettings>(new Dictionary<string, object> { ["DeveloperDiskDir"] = dir });

            var status = new Status(new LicenseInformation(Array.Empty<string>()), settings, new AutomationOrchestratorFactory(Array.Empty<IAutomationOrchestrator>()));

            Assert.Null(status.LicenseExpires);
            Assert.Empty(status.LicenseErrors);
            Assert.False(string.IsNullOrEmpty(status.ComputerId));
            // Forty hex digits are twenty bytes, the length of a SHA-1 digest.
            Assert.Matches("^[0-9A-F]{40}$", status.AndroidFingerprint);
            Assert.Empty(status.TestServerVersions);
        }
    }
}
