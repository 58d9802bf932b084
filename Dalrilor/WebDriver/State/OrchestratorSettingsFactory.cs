using Dalrilor.Common;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.CodeSigning;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.iOS;
using Dalrilor.Runtime.UI;
using System;

namespace Dalrilor.WebDriver.State
{
    /// <summary>
    /// Provides a number of convenience methods to construct <see cref="MobileTestSettings"/> objects.
    /// Use this class to avoid that Dalrilor Desktop becomes responsible for providing the required
    /// parameters, which protects against potential breaking changes.
    /// </summary>
    public static class OrchestratorSettingsFactory
    {
        /// <summary>
        /// Gets the orchestrator settings for an application test.
        /// </summary>
        /// <param name="app">
        /// The app that needs to be tested.
        /// </param>
        /// <param name="device">
        /// The device on which to run the application.
        /// </param>
        /// <param name="package">
        /// The package containing developer signing identities, when testing on iOS devices.
        /// </param>
        /// <param name="agentSigningContext">
        /// The developer signing parameters used to sign the agent, when running on iOS devices.
        /// </param>
        /// <param name="appSigningContext">
        /// The developer signing parameters used to sign the application under test, when running on iOS devices.
        /// </param>
        /// <param name="clearApplicationSettings">
        /// A value indicating whether the application data needs to be cleared before launching
        /// the application.
        /// </param>
        /// <param name="restartApplication">
        /// A value indicating whether the application needs to be restarted before launching
        /// the application.
        /// </param>
        /// <param name="reinstallApplication">
        /// A value indicating whether the application needs to be reinstalled before launching
        /// the application.
        /// </param>
        /// <param name="recordingPrestart">
        /// A value indicating whether the application should be recorded after it has been launched, or before it has been launched.
        /// </param>
        /// <param name="settings">
        /// The global terminal settings.
        /// </param>
        /// <returns>
        /// The settings.
        /// </returns>
        /// <remarks>
        /// Any argument that is not strictly required may be <c>null</c>
        /// </remarks>
        public static MobileTestSettings GetSettings(App app, IDevice device, IDeveloperProfilePackage package, SigningContext agentSigningContext, SigningContext appSigningContext, bool clearApplicationSettings, bool restartApplication, bool reinstallApplication, bool recordingPrestart, ISettings settings)
        {
            // app is checked first because only AppPath is read from it; device and signing checks
            // happen in the private GetSettings.
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            var value = GetSettings(device, package, agentSigningContext, appSigningContext, clearApplicationSettings, restartApplication, reinstallApplication, recordingPrestart, settings);
            value.ApplicationPath = app.AppPath;
            return value;
        }

        /// <summary>
        /// Gets the orchestrator settings for a web test.
        /// </summary>
        /// <param name="device">
        /// The device on which to run the web test.
        /// </param>
        /// <param name="package">
        /// The package containing developer signing identities, when testing on iOS devices.
        /// </param>
        /// <param name="clearApplicationSettings">
        /// A value indicating whether the application data needs to be cleared before launching
        /// the application.
        /// </param>
        /// <param name="restartApplication">
        /// A value indicating whether the application needs to be restarted before launching
        /// the application.
        /// </param>
        /// <param name="reinstallApplication">
        /// A value indicating whether the application needs to be reinstalled before launching
        /// the application.
        /// </param>
        /// <param name="settings">
        /// The global terminal settings.
        /// </param>
        /// <returns>
        /// The settings.
        /// </returns>
        /// <remarks>
        /// Any argument that is not strictly required may be <c>null</c>
        /// </remarks>
        public static MobileTestSettings GetWebSettings(IDevice device, IDeveloperProfilePackage package, bool clearApplicationSettings, bool restartApplication, bool reinstallApplication, ISettings settings)
        {
            // Web tests never sign an app or agent here. For iOS devices both contexts are null,
            // so the private GetSettings throws.
            var value = GetSettings(device, package, null, null, clearApplicationSettings, restartApplication, reinstallApplication, false, settings);
            value.ApplicationType = ApplicationType.Website;
            return value;
        }

        /// <summary>
        /// Gets the orchestrator settings for a device test.
        /// </summary>
        /// <param name="device">
        /// The device on which to run the test.
        /// </param>
        /// <param name="developerProfilePackage">
        /// The package containing developer signing identities, when testing on iOS devices.
        /// </param>
        /// <param name="agentSigningContext">
        /// The developer signing parameters used to sign the agent, when running on iOS devices.
        /// </param>
        /// <param name="settings">
        /// The global terminal settings.
        /// </param>
        /// <returns>
        /// The settings.
        /// </returns>
        /// <remarks>
        /// Any argument that is not strictly required may be <c>null</c>
        /// </remarks>
        public static MobileTestSettings GetDeviceSettings(IDevice device, IDeveloperProfilePackage developerProfilePackage, SigningContext agentSigningContext, ISettings settings)
        {
            // Only the agent is signed; a device test on iOS needs a non-null agentSigningContext.
            var value = GetSettings(device, developerProfilePackage, agentSigningContext, null, false, false, false, false, settings);
            value.ApplicationType = ApplicationType.Device;
            return value;
        }

        /// <summary>
        /// Gets an automation orchestrator.
        /// </summary>
        /// <param name="app">
        /// The application which needs to be launched. Set to <c>null</c> to launch just the device.
        /// </param>
        /// <param name="automationOrchestratorFactory">
        /// The automation orchestrator factory with which to launch the orchestrator.
        /// </param>
        /// <param name="device">
        /// The device on which to launch the application.
        /// </param>
        /// <param name="deviceProvider">
        /// The device provider with which to launch the orchestrator.
        /// </param>
        /// <param name="package">
        /// The package containing developer signing identities, when testing on iOS devices.
        /// </param>
        /// <param name="agentSigningContext">
        /// The developer signing parameters used to sign the agent, when running on iOS devices.
        /// </param>
        /// <param name="appSigningContext">
        /// The developer signing parameters used to sign the application under test, when running on iOS devices.
        /// </param>
        /// <param name="clearApplicationSettings">
        /// A value indicating whether the application data needs to be cleared before launching
        /// the application.
        /// </param>
        /// <param name="restartApplication">
        /// A value indicating whether the application needs to be restarted before launching
        /// the application.
        /// </param>
        /// <param name="reinstallApplication">
        /// A value indicating whether the application needs to be reinstalled before launching
        /// the application.
        /// </param>
        /// <param name="recordingPrestart">
        /// A value indicating whether the application should be recorded after it has been launched, or before it has been launched.
        /// </param>
        /// <param name="settings">
        /// The global terminal settings.
        /// </param>
        /// <returns>
        /// A <see cref="Tuple{T1,T2}"/> having the <see cref="IAutomationOrchestrator"/> as
        /// its first element, and the <see cref="IOrchestrationSettings"/> which were
        /// used to launch this automation orchestrator as the second element.
        /// </returns>
        public static Tuple<IAutomationOrchestrator, IOrchestrationSettings> GetOrchestrator(App app, AutomationOrchestratorFactory automationOrchestratorFactory, IDevice device, IDeviceProvider deviceProvider, IDeveloperProfilePackage package, SigningContext agentSigningContext, SigningContext appSigningContext, bool clearApplicationSettings, bool restartApplication, bool reinstallApplication, bool recordingPrestart, ISettings settings)
        {
            // The factory is the only argument checked up front; the others are validated while
            // the settings are built.
            if (automationOrchestratorFactory == null)
            {
                throw new ArgumentNullException(nameof(automationOrchestratorFactory));
            }

            // A null app falls back to device settings, and the app signing context and replay
            // flags are then ignored.
            var mobileTestSettings = app != null ? OrchestratorSettingsFactory.GetSettings(app, device, package, agentSigningContext, appSigningContext, clearApplicationSettings, restartApplication, reinstallApplication, recordingPrestart, settings) : OrchestratorSettingsFactory.GetDeviceSettings(device, package, agentSigningContext, settings);
            return automationOrchestratorFactory.GetOrchestrator(device, deviceProvider, mobileTestSettings);
        }

        /// <summary>
        /// Gets an automation orchestrator that can be used to automate a web browser on a device.
        /// </summary>
        /// <param name="device">
        /// The device on which to launch the web browser.
        /// </param>
        /// <param name="automationOrchestratorFactory">
        /// The automation orchestrator factory with which to launch the orchestrator.
        /// </param>
        /// <param name="deviceProvider">
        /// The device provider with which to launch the orchestrator.
        /// </param>
        /// <param name="package">
        /// The package containing developer signing identities, when testing on iOS devices.
        /// </param>
        /// <param name="clearApplicationSettings">
        /// A value indicating whether the application data needs to be cleared before launching
        /// the application.
        /// </param>
        /// <param name="restartApplication">
        /// A value indicating whether the application needs to be restarted before launching
        /// the application.
        /// </param>
        /// <param name="reinstallApplication">
        /// A value indicating whether the application needs to be reinstalled before launching
        /// the application.
        /// </param>
        /// <param name="settings">
        /// The global terminal settings.
        /// </param>
        /// <returns>
        /// A <see cref="Tuple{T1,T2}"/> having the <see cref="IAutomationOrchestrator"/> as
        /// its first element, and the <see cref="IOrchestrationSettings"/> which were
        /// used to launch this automation orchestrator as the second element.
        /// </returns>
        public static Tuple<IAutomationOrchestrator, IOrchestrationSettings> GetWebOrchestrator(IDevice device, AutomationOrchestratorFactory automationOrchestratorFactory, IDeviceProvider deviceProvider, IDeveloperProfilePackage package, bool clearApplicationSettings, bool restartApplication, bool reinstallApplication, ISettings settings)
        {
            if (automationOrchestratorFactory == null)
            {
                throw new ArgumentNullException(nameof(automationOrchestratorFactory));
            }

            var mobileTestSettings = OrchestratorSettingsFactory.GetWebSettings(device, package, clearApplicationSettings, restartApplication, reinstallApplication, settings);
            return automationOrchestratorFactory.GetOrchestrator(device, deviceProvider, mobileTestSettings);
        }

        /// <summary>
        /// Gets the orchestration settings for the specified device.
        /// </summary>
        /// <param name="device">
        /// The device for which to request settings.
        /// </param>
        /// <param name="developerProfilePackage">
        /// The package containing developer signing identities, when testing on iOS devices.
        /// </param>
        /// <param name="agentSigningContext">
        /// The developer signing parameters used to sign the agent, when running on iOS devices.
        /// </param>
        /// <param name="appSigningContext">
        /// The developer signing parameters used to sign the application under test, when running on iOS devices.
        /// </param>
        /// <param name="clearApplicationSettings">
        /// A value indicating whether the application data needs to be cleared before launching
        /// the application.
        /// </param>
        /// <param name="restartApplication">
        /// A value indicating whether the application needs to be restarted before launching
        /// the application.
        /// </param>
        /// <param name="reinstallApplication">
        /// A value indicating whether the application needs to be reinstalled before launching
        /// the application.
        /// </param>
        /// <param name="recordingPrestart">
        /// A value indicating whether the application should be recorded after it has been launched, or before it has been launched.
        /// </param>
        /// <param name="settings">
        /// The desktop terminal settings.
        /// </param>
        /// <returns>
        /// The orchestration settings for the specified device.
        /// </returns>
        private static MobileTestSettings GetSettings(IDevice device, IDeveloperProfilePackage developerProfilePackage, SigningContext agentSigningContext, SigningContext appSigningContext, bool clearApplicationSettings, bool restartApplication, bool reinstallApplication, bool recordingPrestart, ISettings settings)
        {
            // A null Configuration is reported as a null device, since the operating system is
            // read from it.
            if (device == null || device.Configuration == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (device.Configuration.OperatingSystem == MobileOperatingSystem.iOS && developerProfilePackage == null)
            {
                throw new ArgumentNullException(nameof(developerProfilePackage));
            }

            // At least one signing context is needed: the app context signs the default profile,
            // and the agent context fills in when there is no app context.
            if (device.Configuration.OperatingSystem == MobileOperatingSystem.iOS && appSigningContext == null && agentSigningContext == null)
            {
                throw new InvalidOperationException("For iOS devices you, need to specify at least an application signing context or an agent signing context.");
            }

            var mobileTestSettings = new MobileTestSettings();
            mobileTestSettings.ReplaySettings.ClearApplicationSettings = clearApplicationSettings;
            mobileTestSettings.ReplaySettings.ReinstallApplication = reinstallApplication;
            mobileTestSettings.ReplaySettings.RestartApplication = restartApplication;

            mobileTestSettings.Devices.Add(
              new TargetDevice
              {
                  DeviceId = device.UniqueId,
                  ProviderId = device.ProviderId,
              });

            if (device.Configuration.OperatingSystem == MobileOperatingSystem.Android)
            {
                // The cast throws InvalidCastException when settings is non-null but not a
                // ConfigSettings; a null settings only leaves the key null.
                mobileTestSettings.GoogleGeoApiKey = ((ConfigSettings)settings)?.GoogleGeoApiKey;
            }

            if (device.Configuration.OperatingSystem == MobileOperatingSystem.iOS)
            {
                mobileTestSettings.RecordingPrestart = recordingPrestart;

                // The profile ids here must match the keys used in Profiles.Add below.
                var iosSettings = new iOSSettings
                {
                    DefaultProfileId = "default",
                    AgentProfileId = "agent",
                };

                // Default profile: the app signing identity when given, otherwise the agent's. For
                // example, an agent-only run signs both profiles with the same certificate and
                // provisioning profile.
                if (appSigningContext != null)
                {
                    iosSettings.Profiles.Add("default", new DeveloperProfileSettings(developerProfilePackage)
                    {
                        Id = "default",
                        IdentityThumbprint = appSigningContext.SelectedCertificate.Thumbprint,
                        ProvisioningProfileId = appSigningContext.SelectedProvisioningProfile.Uuid
                    });
                }
                else if (agentSigningContext != null)
                {
                    iosSettings.Profiles.Add("default", new DeveloperProfileSettings(developerProfilePackage)
                    {
                        Id = "default",
                        IdentityThumbprint = agentSigningContext.SelectedCertificate.Thumbprint,
                        ProvisioningProfileId = agentSigningContext.SelectedProvisioningProfile.Uuid
                    });
                }

                // The "agent" profile exists only when an agent context is given, even though
                // AgentProfileId is always "agent".
                if (agentSigningContext != null)
                {
                    iosSettings.Profiles.Add("agent", new DeveloperProfileSettings(developerProfilePackage)
                    {
                        Id = "agent",
                        IdentityThumbprint = agentSigningContext.SelectedCertificate.Thumbprint,
                        ProvisioningProfileId = agentSigningContext.SelectedProvisioningProfile.Uuid
                    });
                }

                // DefaultProfile is always set at this point, because the check above guarantees
                // at least one signing context.
                iosSettings.DefaultProfile.Validate();
                iosSettings.Validate();

                mobileTestSettings.iOSSettings = iosSettings;
            }

            return mobileTestSettings;
        }
    }
}
