/*
 * Checks that ConfigSettings reads each setting from a JSON file and resolves relative folders
 * under LocalAppData, and that a missing file throws. The settings file is written into a new
 * folder under the temp path, so each run starts with no data folder.
 */
using System;
using System.IO;
using System.Linq;
using Dalrilor.Common;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Settings
{
    public class ConfigSettingsTests
    {
        [Fact]
        public void ReadsTheFileAndResolvesFoldersUnderLocalAppData()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "appsettings.json");
            // Backslashes in the data path are doubled so that a Windows path stays a valid JSON
            // string.
            File.WriteAllText(file, @"{
  ""WebDriverUrl"": ""http://127.0.0.1:4723"",
  ""VncServerPort"": 5901,
  ""DebugMode"": true,
  ""LocalAppData"": """ + Path.Combine(dir, "data").Replace("\\", "\\\\") + @""",
  ""DeveloperDiskDir"": ""DeveloperDisks"",
  ""LogDirectory"": ""/var/log/dalrilor"",
  ""AndroidScreenshotFeed"": ""scrcpy"",
  ""DeviceConnectTimeout"": 30,
  ""DisabledDeviceProviders"": [ ""6d1e1c5e-3c1b-4b8f-9a7e-2f2f1b0c9d11"" ]
}");

            ConfigSettings settings = new ConfigSettings(file);

            // The URL is written without a trailing slash and comes back with one.
            Assert.Equal("http://127.0.0.1:4723/", settings.WebDriverUrl);
            Assert.Equal(5901, settings.VncServerPort);
            Assert.True(settings.DebugMode);
            // A relative DeveloperDiskDir is joined under LocalAppData, while the absolute
            // LogDirectory is kept as written.
            Assert.Equal(Path.Combine(dir, "data", "DeveloperDisks"), settings.DeveloperDiskDir);
            Assert.Equal("/var/log/dalrilor", settings.LogDirectory);
            Assert.Equal("scrcpy", settings.AndroidScreenshotFeed);
            Assert.Equal(30, settings.DeviceConnectTimeout);
            Assert.Equal(new Guid("6d1e1c5e-3c1b-4b8f-9a7e-2f2f1b0c9d11"), settings.DisabledDeviceProviders.Single());
            // The test never creates the data folder, so ConfigSettings must have made it.
            Assert.True(Directory.Exists(settings.LocalAppData));
            Assert.Equal(Path.Combine(dir, "data", "Dalrilor.license"), settings.GetLicensePaths().First());
            Assert.Equal(Path.Combine(dir, "data", "TestServers"), settings.GetCalabashTestServerFolder());
        }

        [Fact]
        public void AMissingFileIsAnError()
        {
            // The random folder in the path does not exist, so the file cannot be found.
            Assert.Throws<FileNotFoundException>(() => new ConfigSettings(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "appsettings.json")));
        }
    }
}
