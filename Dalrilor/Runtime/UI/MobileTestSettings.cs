using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using Dalrilor.Common;
using Dalrilor.Primitives;
using Dalrilor.Runtime.Android;
using Dalrilor.Runtime.iOS;
using Dalrilor.Runtime.Properties;
using Dalrilor.Runtime.Validation;

namespace Dalrilor.Runtime.UI
{
    /// <summary>
    /// Represents Mobile Test UI application's settings.
    /// </summary>
    public class MobileTestSettings : ActiveDataObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MobileTestSettings"/> class.
        /// </summary>
        public MobileTestSettings()
        {
            // IsOpening is raised while child objects are built and registered, so that setup is
            // not treated as user edits; it is lowered before ClearDirty so the new instance
            // starts clean.
            this.IsOpening = true;

            this.ApplicationType = ApplicationType.Native;
            this.Devices = new ObservableCollection<TargetDevice>();
            this.RegisterChildCollection(this.Devices);

            this.ReplaySettings = new ApplicationRunnerSettings();
            this.RegisterChild(this.ReplaySettings);

            this.Timeouts = new TimeoutSettings();
            this.RegisterChild(this.Timeouts);

            this.IsOpening = false;
            // Clearing the dirty state after every child is registered makes a freshly built
            // settings object count as unchanged.
            this.ClearDirty();
            // Validation runs once at the end, when every required child exists, so the Devices
            // count rule (at least one device) is already reported on a new, empty instance.
            this.Validate();
        }

        /// <summary>
        /// Gets or sets the file name of the file that holds this <see cref="MobileTestSettings"/>
        /// instance.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the repository location of the orchestrator.
        /// </summary>
        public Guid? Orchestrator { get; set; }

        /// <summary>
        /// Gets the application runner settings.
        /// </summary>
        [ObjectValidator]
        [Required]
        public ApplicationRunnerSettings ReplaySettings { get; private set; }

        /// <summary>
        /// Gets the timeout settings.
        /// </summary>
        [ObjectValidator]
        [Required]
        public TimeoutSettings Timeouts { get; private set; }

        private KeystoreSettings androidSettings;

        /// <summary>
        /// Gets or sets the Android package signer settings.
        /// </summary>
        [ObjectValidator]
        public KeystoreSettings AndroidSettings
        {
            get
            {
                return this.androidSettings;
            }

            set
            {
                if (this.androidSettings != value)
                {
                    // The old keystore settings are unregistered before the swap so that changes
                    // to a replaced object no longer reach this one; null on either side goes
                    // through the same calls.
                    this.UnregisterChild(this.androidSettings);
                    this.androidSettings = value;
                    this.RegisterChild(this.androidSettings);
                    this.OnPropertyChanged("AndroidSettings");
                }
            }
        }

        private iOSSettings iosSettings;

        /// <summary>
        /// Gets or sets the iOS package signer settings.
        /// </summary>
        [ObjectValidator]
        [ProfileDeviceValidator]
        public iOSSettings iOSSettings
        {
            get
            {
                return this.iosSettings;
            }

            set
            {
                if (this.iosSettings != value)
                {
                    // The same swap order as AndroidSettings: unregister the old child, store the
                    // new one, register it, then raise the change under the property name.
                    this.UnregisterChild(this.iosSettings);
                    this.iosSettings = value;
                    this.RegisterChild(this.iosSettings);
                    this.OnPropertyChanged("iOSSettings");
                }
            }
        }

        /// <summary>
        /// Gets or sets the application type.
        /// </summary>
        public ApplicationType ApplicationType { get; set; }

        /// <summary>
        /// Gets or sets the package name of the mobile browser used in web tests.
        /// </summary>
        public string BrowserPackageName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the recording process should start
        /// before the application is launched.
        /// </summary>
        public bool RecordingPrestart { get; set; }

        /// <summary>
        /// Gets or sets the Google Geo API key.
        /// </summary>
        public string GoogleGeoApiKey { get; set; }

        /// <summary>
        /// Gets or sets the file path of the application to analyze the recording of.
        /// </summary>
        [FileExtensions(Extensions = ".apk,.ipa", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "MobileTestSettingsApplicationExtensionInvalid")]
        [FileExistsValidator(FullPathProperty = "ApplicationFullPath")]
        public string ApplicationPath { get; set; }

        /// <summary>
        /// Gets the full path to the file that contains the application.
        /// </summary>
        public string ApplicationFullPath
        {
            get
            {
                // With no FileName the base directory is null, so a relative ApplicationPath is
                // resolved by SettingsPath without a settings folder.
                return SettingsPath.GetFullPath(this.FileName == null ? null : Path.GetDirectoryName(this.FileName), this.ApplicationPath);
            }
        }

        /// <summary>
        /// Gets the settings for the devices that can be targeted by the application runner.
        /// </summary>
        [ObjectCollectionValidator]
        [ObjectCollectionCountValidator(LowerBound = 1, ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "MobileTestSettingsDeviceMissing")]
        public ObservableCollection<TargetDevice> Devices { get; private set; }

        /// <summary>
        /// Gets the orchestration settings for the specified operating system.
        /// </summary>
        /// <param name="operatingSystem">The operating system for which to get the settings.</param>
        /// <returns>
        /// The orchestration settings for the <paramref name="operatingSystem"/>.
        /// </returns>
        public IOrchestrationSettings GetOrchestrationSettings(MobileOperatingSystem operatingSystem)
        {
            switch (operatingSystem)
            {
                case MobileOperatingSystem.Android:
                    // A fresh KeystoreSettings is the fallback whenever no usable Android settings
                    // exist, so Android sessions never get a null keystore.
                    KeystoreSettings keystoreSettings = new KeystoreSettings();

                    // The user's keystore is used only when a DefaultKeystoreId is set and is not
                    // the literal "default"; in every other case the fresh keystore above is kept.
                    if (this.AndroidSettings != null &&
                        this.AndroidSettings.DefaultKeystoreId != null &&
                        !string.Equals(this.AndroidSettings.DefaultKeystoreId, "default"))
                    {
                        keystoreSettings = this.AndroidSettings;
                    }

                    return new AndroidOrchestratorSettings(keystoreSettings, this.GoogleGeoApiKey);

                case MobileOperatingSystem.iOS:
                    // iOS sessions cannot be built without a default profile, so a missing one
                    // throws instead of yielding partial settings.
                    if (this.iOSSettings == null || this.iOSSettings.DefaultProfile == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // DefaultProfile being non-null means DefaultProfileId is a key in Profiles,
                    // so this lookup cannot miss.
                    var orchestrationSettings = this.iOSSettings.Profiles[this.iOSSettings.DefaultProfileId].GetOrchestrationSettings();
                    orchestrationSettings.RecordingPrestart = this.RecordingPrestart;

                    // A profile stored under the key "agent" supplies the certificate and
                    // provisioning profile for the device agent; without one those two values are
                    // left unset.
                    if (this.iosSettings.Profiles.ContainsKey("agent"))
                    {
                        var agentProfile = this.iosSettings.Profiles["agent"];
                        orchestrationSettings.DeviceAgentCertificate = agentProfile.Certificate;
                        orchestrationSettings.DeviceAgentProvisioningProfile = agentProfile.ProvisioningProfile;
                    }

                    return orchestrationSettings;

                default:
                    // Only Android and iOS are handled; any other operating system value throws.
                    throw new ArgumentOutOfRangeException(nameof(operatingSystem));
            }
        }
    }
}
