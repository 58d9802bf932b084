using System;
using System.Collections.Generic;
using System.IO;
using Dalrilor.Common;
using Dalrilor.Runtime;
using Microsoft.Extensions.Configuration;

namespace Dalrilor.WebDriver
{
    /// <summary>
    /// The settings of the WebDriver host, read from an appsettings.json file. Each key of the
    /// file sets the property of the same name. Relative folders and files in it are taken
    /// relative to <see cref="LocalAppData"/>.
    /// </summary>
    public class ConfigSettings : ISettings
    {
        /// <summary>
        /// The name of the settings file that is read from the current directory.
        /// </summary>
        public const string DefaultFileName = "appsettings.json";

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigSettings"/> class from the
        /// appsettings.json file in the current directory.
        /// </summary>
        public ConfigSettings()
            : this(DefaultFileName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigSettings"/> class from a settings file.
        /// </summary>
        /// <param name="configurationFilePath">
        /// The path of the appsettings.json file; a relative path is taken relative to the current directory.
        /// </param>
        public ConfigSettings(string configurationFilePath)
        {
            if (configurationFilePath == null)
            {
                throw new ArgumentNullException(nameof(configurationFilePath));
            }

            IConfiguration configuration = new ConfigurationBuilder()
                .AddJsonFile(Path.GetFullPath(configurationFilePath), optional: false, reloadOnChange: false)
                .Build();
            configuration.Bind(this, options => options.BindNonPublicProperties = true);

            this.LocalAppData = Path.GetFullPath(this.LocalAppData ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Dalrilor"));
            this.CommonAppData = Path.GetFullPath(this.CommonAppData ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Dalrilor"));
            this.DeveloperDiskDir = SettingsPath.GetFullPath(this.LocalAppData, this.DeveloperDiskDir);
            this.LogDirectory = SettingsPath.GetFullPath(this.LocalAppData, this.LogDirectory);
            this.CommandTemplatesPath = SettingsPath.GetFullPath(this.LocalAppData, this.CommandTemplatesPath);

            // Program prints WebDriverUrl + "wd/hub/status", so the URL must end in a slash.
            if (this.WebDriverUrl != null && !this.WebDriverUrl.EndsWith("/", StringComparison.Ordinal))
            {
                this.WebDriverUrl += "/";
            }

            // The licence files and the test servers are written under this folder.
            Directory.CreateDirectory(this.LocalAppData);
        }

        /// <summary>
        /// Gets the URL the WebDriver server listens on, ending in a slash.
        /// </summary>
        public string WebDriverUrl { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the web front-end pages are served.
        /// </summary>
        public bool FrontendEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the VNC server is started.
        /// </summary>
        public bool VncServerEnabled { get; private set; }

        /// <summary>
        /// Gets the port the VNC server listens on.
        /// </summary>
        public int VncServerPort { get; private set; }

        /// <inheritdoc/>
        public bool DebugMode { get; set; }

        /// <summary>
        /// Gets a value indicating whether the requests and responses are traced to a log file.
        /// </summary>
        public bool TracingEnabled { get; private set; }

        /// <summary>
        /// Gets the folder of the log files, or <see langword="null"/> to write no log files.
        /// </summary>
        public string LogDirectory { get; private set; }

        /// <summary>
        /// Gets the number of log files that are kept.
        /// </summary>
        public int LogMaxFileCount { get; private set; }

        /// <summary>
        /// Gets the path of the file that holds the custom command templates.
        /// </summary>
        public string CommandTemplatesPath { get; private set; }

        /// <summary>
        /// Gets the password of the developer profile.
        /// </summary>
        public string DeveloperProfilePassword { get; private set; }

        /// <summary>
        /// Gets the key for the Google geolocation API that Android sessions use.
        /// </summary>
        public string GoogleGeoApiKey { get; private set; }

        /// <inheritdoc/>
        public string AndroidAdbPath { get; private set; }

        /// <inheritdoc/>
        public string AndroidUsbDriverPath { get; private set; }

        /// <inheritdoc/>
        public string InstallDir => this.AssemblyDir;

        /// <inheritdoc/>
        public string AssemblyDir => Path.GetDirectoryName(typeof(ConfigSettings).Assembly.Location);

        /// <inheritdoc/>
        public string MobileDeviceDir { get; private set; }

        /// <inheritdoc/>
        public string DeveloperDiskDir { get; private set; }

        /// <inheritdoc/>
        public string LocalAppData { get; private set; }

        /// <inheritdoc/>
        public string CommonAppData { get; private set; }

        /// <inheritdoc/>
        public IEnumerable<Guid> DisabledDeviceProviders { get; private set; } = Array.Empty<Guid>();

        /// <inheritdoc/>
        public int XcuiTestPlanTimeout { get; private set; }

        /// <summary>
        /// Gets the number of seconds to wait for a device to connect (the device providers read it as seconds).
        /// </summary>
        public int DeviceConnectTimeout { get; private set; }

        /// <summary>
        /// Gets the number of seconds to wait for a device to disconnect (the device providers read it as seconds).
        /// </summary>
        public int DeviceDisconnectTimeout { get; private set; }

        /// <inheritdoc/>
        public string iOSScreenshotFeed { get; private set; }

        /// <inheritdoc/>
        public string AndroidScreenshotFeed { get; private set; }

        /// <inheritdoc/>
        public bool DisableDeviceDaemons { get; private set; }

        /// <inheritdoc/>
        public string UsbMuxerHost { get; private set; }
    }
}
