/*
 * Holds the state of one WebDriver test session on a device: its capabilities, device,
 * interpreter, player, element ID map, timeouts and status. Start checks the capabilities and
 * device, then builds the test settings. For Apple devices that step also picks the signing
 * contexts. It then runs the application, gets an orchestrator, and wires either a Selenium
 * interpreter to the device automation endpoint or a Player with its interpreter. Any failure
 * after those checks is recorded in Status and StatusMessage instead of being thrown, and Ready is
 * raised either way. GetOrchestrator reuses the orchestrator that Start or SetOrchestrator stored,
 * or builds one on first use.
 */
namespace Dalrilor.WebDriver.State
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.DependencyInjection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Dalrilor.iOS.Apps;
    using Dalrilor.iOS.CodeSigning;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using Dalrilor.Runtime.ApplicationStorage;
    using Dalrilor.Runtime.TestExecution;
    using Dalrilor.Runtime.UI;
    using Dalrilor.WebDriver.Interpreters;
    using Dalrilor.WebDriver.Interpreters.Interpreters;
    using Dalrilor.WebDriver.Logger;
    using Capabilities = Dalrilor.WebDriver.Models.Capabilities;
    using Device = Dalrilor.WebDriver.Models.Device;

    /// <summary>
    /// Represents a UI test session.
    /// </summary>
    public class Session : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// The name of the browser window when using the device driver.
        /// </summary>
        private const string DeviceWindowName = "device";
        private readonly IApplicationStore applicationStore;
        private readonly ITestLogger logger;
        /// <summary>
        /// Assigned together with the orchestrator, by Start or by GetOrchestrator; SetOrchestrator
        /// leaves it untouched, so it can describe an earlier orchestrator.
        /// </summary>
        private Runtime.IOrchestrationSettings orchestratorSettings;
        /// <summary>
        /// Maps element names to Selenium element IDs; exposed unchanged through ElementIds, so
        /// callers add and remove entries directly.
        /// </summary>
        private readonly Dictionary<string, string> elementIds = new Dictionary<string, string>();
        private readonly IDeveloperProfilePackage developerProfilePackage;
        private readonly IApplicationRunner applicationRunner;
        private readonly IDeviceProviderFactory deviceProviderFactory;
        private readonly AutomationOrchestratorFactory automationOrchestratorFactory;
        private readonly Dalrilor.Common.AppPackages.IAppPackageFactory appPackageFactory;
        private readonly Dalrilor.Common.ISettings settings;
        private readonly Dalrilor.WebDriver.Strategies.StrategyFactory strategyFactory;
        /// <summary>
        /// Set only by GetMobileTestSettings on Apple devices; it stays null on other platforms and
        /// before Start, and is still passed on to the orchestrator factories.
        /// </summary>
        private SigningContext agentSigningContext;
        /// <summary>
        /// Set only for App sessions on Apple devices, after the app package has been inspected;
        /// null in every other case.
        /// </summary>
        private SigningContext appSigningContext;
        /// <summary>
        /// Cached orchestrator; GetOrchestrator builds one only while this is null.
        /// </summary>
        private IAutomationOrchestrator orchestrator;
        private WidgetClassFactory widgetClassFactory;
        private SessionStatus status;
        private string statusMessage;

        /// <summary>
        /// Seven dependencies are checked for null; developerProfilePackage,
        /// automationOrchestratorFactory and settings are stored without a check.
        /// </summary>
        internal Session(
            Guid id,
            IApplicationStore applicationStore,
            ITestLogger logger,
            IDeveloperProfilePackage developerProfilePackage,
            IApplicationRunner applicationRunner,
            IDeviceProviderFactory deviceProviderFactory,
            AutomationOrchestratorFactory automationOrchestratorFactory,
            Dalrilor.Common.AppPackages.IAppPackageFactory appPackageFactory,
            Dalrilor.Common.ISettings settings,
            WidgetClassFactory widgetClassFactory,
            Dalrilor.WebDriver.Strategies.StrategyFactory strategyFactory)
        {
            if (applicationStore == null)
            {
                throw new ArgumentNullException(nameof(applicationStore));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (applicationRunner == null)
            {
                throw new ArgumentNullException(nameof(applicationRunner));
            }

            if (deviceProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceProviderFactory));
            }

            if (appPackageFactory == null)
            {
                throw new ArgumentNullException(nameof(appPackageFactory));
            }

            if (widgetClassFactory == null)
            {
                throw new ArgumentNullException(nameof(widgetClassFactory));
            }

            if (strategyFactory == null)
            {
                throw new ArgumentNullException(nameof(strategyFactory));
            }

            this.Id = id;
            // Goes through the property setter, but no PropertyChanged handler can be attached
            // yet, so no notification reaches anyone.
            this.Status = SessionStatus.Unknown;
            this.CreatedAt = DateTime.UtcNow;

            this.logger = logger;
            this.applicationStore = applicationStore;
            this.developerProfilePackage = developerProfilePackage;
            this.applicationRunner = applicationRunner;
            this.deviceProviderFactory = deviceProviderFactory;
            this.automationOrchestratorFactory = automationOrchestratorFactory;
            this.appPackageFactory = appPackageFactory;
            this.settings = settings;
            this.widgetClassFactory = widgetClassFactory;
            this.strategyFactory = strategyFactory;
        }

        /// <summary>
        /// Ocurs when the session is ready, or has finished loading.
        /// </summary>
        public event EventHandler Ready;

        /// <summary>
        /// Occurs when a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passed to both SigningSettingsGenerator instances in GetMobileTestSettings, for the
        /// agent and for the app; defaults to true.
        /// </summary>
        public bool CheckCertificateRevocation { get; set; } = true;

        /// <summary>
        /// Gets the collection of known elements.
        /// </summary>
        /// <remarks>
        /// This collection contains a map of element names to the
        /// corresponding Selenium IDs.
        /// </remarks>
        [JsonIgnore]
        public Dictionary<string, string> ElementIds => this.elementIds;

        /// <summary>
        /// ScreenshotTimeout is read only by the provider fallback in Screenshot.
        /// </summary>
        [JsonIgnore]
        public SessionTimeouts Timeouts { get; } = new SessionTimeouts();

        /// <summary>
        /// Gets the session ID.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets the date and time at which this session was created.
        /// </summary>
        public DateTime CreatedAt { get; private set; }

        /// <summary>
        /// Gets or sets the Dalrilor device on which this session runs.
        /// </summary>
        [JsonIgnore]
        public IDevice Device { get; set; }

        /// <summary>
        /// Resolved from the factory on every read for the current Device, so it changes if Device
        /// is replaced.
        /// </summary>
        [JsonIgnore]
        public IDeviceProvider DeviceProvider => this.deviceProviderFactory.GetProvider(this.Device, false);

        /// <summary>
        /// Gets the object model of the device on which this session runs.
        /// </summary>
        [JsonProperty(PropertyName = "Device")]
        public Device DeviceInformation => Models.Device.CopyFrom(this.Device);

        /// <summary>
        /// Start throws when this is null. GetOrchestrator and Screenshot read it without a check,
        /// so it must be set before they are called.
        /// </summary>
        public Capabilities Capabilities { get; set; }

        /// <summary>
        /// Gets or sets the player for this session.
        /// </summary>
        [JsonIgnore]
        public Player Player { get; set; }

        /// <summary>
        /// Gets or sets the name of the window which is the target of the Selenium command.
        /// </summary>
        /// <seealso href="https://www.w3.org/TR/webdriver/#get-window-handle"/>
        [JsonIgnore]
        public string WindowName { get; set; }

        /// <summary>
        /// Gets or sets the details of the running application. This field is only set
        /// after the session has started.
        /// </summary>
        [JsonIgnore]
        public RunApplicationDetails ApplicationDetails { get; set; }

        /// <summary>
        /// Gets or sets the status of the session.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SessionStatus Status
        {
            // No equality check guards the setter, so assigning the same status again still raises
            // PropertyChanged.
            get
            {
                return this.status;
            }

            set
            {
                // The value is stored before notifying, so handlers that read Status see the new
                // value.
                this.status = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a message that displays the status of the session.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return this.statusMessage;
            }

            set
            {
                // Same as Status: the message is stored first and PropertyChanged fires on every
                // assignment, named "StatusMessage" by CallerMemberName.
                this.statusMessage = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by InitializeInterpreter for non-web player sessions; WebApp sessions set it to
        /// null, and Device sessions never touch it.
        /// </summary>
        [JsonIgnore]
        public IInterpreter NativeInterpreter { get; set; }

        /// <summary>
        /// Holds the same Player as Player for non-web player sessions only.
        /// </summary>
        [JsonIgnore]
        public Player NativePlayer { get; set; }

        /// <summary>
        /// Gets the interpreter that controls the session.
        /// </summary>
        [JsonIgnore]
        public IInterpreter Interpreter { get; set; }

        /// <summary>
        /// Gets the logs that are captured during the session.
        /// </summary>
        [JsonIgnore]
        public ITestLogger Logger => this.logger;

        /// <summary>
        /// Set by Start only when the TakesScreenshot capability is on; Screenshot prefers it over
        /// asking the provider.
        /// </summary>
        [JsonIgnore]
        public IScreenshotFeed ScreenshotFeed { get; internal set; }


        /// <summary>
        /// Gets the dependency injection scope that can be used to resolve loggers.
        /// </summary>
        [JsonIgnore]
        public IServiceScope Scope { get; set; }

        [JsonIgnore]
        public IRecorderSocketClient Recorder { get; set; }

        /// <summary>
        /// Null until Start or GetOrchestrator has built an orchestrator.
        /// </summary>
        [JsonIgnore]
        internal IOrchestrationSettings OrchestratorSettings => this.orchestratorSettings;

        /// <summary>
        /// Lazy path: when no orchestrator is cached, it looks up the app if AppId is set and
        /// builds an orchestrator and its settings from the device, the signing contexts and the
        /// RecordingPrestart capability. The three literal false flags are fixed for this path.
        /// </summary>
        public async Task<IAutomationOrchestrator> GetOrchestrator()
        {
            if (this.orchestrator == null)
            {
                App app = null;

                // Without an AppId the app stays null and the factory gets a null app. A lookup
                // that finds nothing also leaves it null, because the result isn't checked here.
                if (this.Capabilities.AppId != null)
                {
                    app = await this.applicationStore.GetAppAsync(this.Device.Configuration.OperatingSystem, this.Capabilities.AppId, this.Capabilities.AppVersion).ConfigureAwait(false);
                }

                (this.orchestrator, this.orchestratorSettings) = OrchestratorSettingsFactory.GetOrchestrator(app, this.automationOrchestratorFactory, this.Device, this.DeviceProvider, this.developerProfilePackage, this.agentSigningContext, this.appSigningContext, false, false, false, this.Capabilities.RecordingPrestart, this.settings);
            }

            return this.orchestrator;
        }

        /// <summary>
        /// Replaces the cached orchestrator, so later GetOrchestrator calls return it without
        /// rebuilding; orchestratorSettings is not updated.
        /// </summary>
        public void SetOrchestrator(IAutomationOrchestrator orchestrator)
        {
            this.orchestrator = orchestrator;
        }

        /// <summary>
        /// Starts this session.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="System.Threading.Tasks.Task"/> which returns when the task is completed.
        /// </returns>
        public async Task Start(CancellationToken cancellationToken)
        {
            // These checks throw before the try block, so a rejected start neither changes Status
            // nor raises Ready.
            if (this.Capabilities == null)
            {
                throw new InvalidOperationException($"You must provide the session capabilities before you can start a new session.");
            }

            // Enum.IsDefined rejects integer values cast to ApplicationType that name no member;
            // Unknown and None are defined but still refused.
            if (!Enum.IsDefined(typeof(ApplicationType), this.Capabilities.ApplicationType) || this.Capabilities.ApplicationType == ApplicationType.Unknown
                || this.Capabilities.ApplicationType == ApplicationType.None)
            {
                throw new InvalidOperationException($"You must provide a valid application type before you can start a session.");
            }

            // Only App sessions need an AppId; Device and WebApp sessions pass without one.
            if (this.Capabilities.ApplicationType == ApplicationType.App && string.IsNullOrEmpty(this.Capabilities.AppId))
            {
                throw new InvalidOperationException($"You must provide an application ID when starting an native session.");
            }

            if (this.Device == null)
            {
                throw new InvalidOperationException($"You must provide a device on which to start the session before you can start a new session.");
            }

            var progress = new SessionProgress(this);

            try
            {
                // Activate the application
                this.Status = SessionStatus.Deploying;
                progress.ReportIfNotNull($"Deploying the session.");

                // Picks signing contexts on Apple devices and throws when an App session's app
                // isn't in the store; that exception ends in the DeployFailed branch below.
                var settings = await this.GetMobileTestSettings().ConfigureAwait(false);

                // Run the application
                this.ApplicationDetails = await this.applicationRunner.RunApplication(settings, cancellationToken, progress, null).ConfigureAwait(false);
                // The device is resolved again from the provider and device IDs returned by the
                // runner; this.Device itself is not replaced.
                var device = this.deviceProviderFactory.GetDevice(this.ApplicationDetails.ProviderId, this.ApplicationDetails.DeviceId);

                var provider = this.deviceProviderFactory.GetProvider(device, false);

                // Skipped when those IDs resolve to no device; the constructor guarantees Logger
                // is non-null.
                if (this.Logger != null && device != null)
                {
                    var logClient = await this.DeviceProvider.GetLogClient(device, cancellationToken).ConfigureAwait(false);

                    this.Logger.SetDeviceLogClient(logClient);
                }

                (this.orchestrator, this.orchestratorSettings) = this.automationOrchestratorFactory.GetOrchestrator(device, provider, settings);

                // Device sessions talk Selenium directly to the device's automation endpoint, so
                // no Player or orchestrator driver is created and the window name is fixed to
                // "device".
                if (this.Capabilities.ApplicationType == ApplicationType.Device)
                {
                    var endPoint = await provider.GetDeviceAutomationEndPoint(device, cancellationToken).ConfigureAwait(false);

                    this.Interpreter = new SeleniumInterpreter(endPoint, device.Configuration.OperatingSystem);
                    this.WindowName = DeviceWindowName;
                }
                else
                {
                    // Every other type drives the app through an automation driver from the
                    // orchestrator, wrapped in a Player that InitializeInterpreter needs.
                    var driver = this.orchestrator.CreateAutomationDriver(this.ApplicationDetails, cancellationToken);
                    this.Player = new Player(device, driver, this.deviceProviderFactory, true, "WebDriver");

                    this.InitializeInterpreter();
                }

                // The feed is opened only on request; without it, Screenshot falls back to the
                // provider or returns an empty array.
                if (this.Capabilities.TakesScreenshot)
                {
                    this.ScreenshotFeed = provider.GetScreenshotFeed(device);
                }

                // Running is reached only when every earlier step has succeeded.
                this.Status = SessionStatus.Running;
                this.StatusMessage = "The application is running on the device";
                progress.ReportIfNotNull(this.StatusMessage);
            }
            catch (Exception ex)
            {
                // The exception is swallowed: the awaited Start completes normally, so callers
                // must check Status for DeployFailed and read the reason from StatusMessage.
                this.Status = SessionStatus.DeployFailed;
                this.StatusMessage = ex.Message;
                progress.Report(ex.Message);
                // Goes to the static event source, which writes only when its Logger has been
                // assigned.
                SessionEventSource.Instance.DeployFailed(ex.ToString());
                this.logger.SessionRuntimeException(this.Id, ex);
            }
            finally
            {
                // Raised on both success and failure, so Ready means finished loading, not started
                // successfully.
                this.OnReady(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns an empty array when screenshots are off. With a live feed it returns a
        /// compressed frame from that feed; otherwise it asks the device provider, bounded by
        /// ScreenshotTimeout.
        /// </summary>
        public async Task<byte[]> Screenshot()
        {
            if (!this.Capabilities.TakesScreenshot)
            {
                return Array.Empty<byte>();
            }

            // A feed that has already been disposed is skipped in favour of the provider path.
            if (this.ScreenshotFeed != null && !this.ScreenshotFeed.Disposed)
            {
                // The cast uses as, so a feed that is not an IRawScreenshotFeed yields null here.
                var rawScreenshotFeed = this.ScreenshotFeed as IRawScreenshotFeed;
                using (var ms = new System.IO.MemoryStream())
                {
                    rawScreenshotFeed.GetCompressedScreenshot(ms);
                    return ms.ToArray();
                }
            }

            var device = this.Device;
            var provider = this.deviceProviderFactory.GetProvider(this.Device, false);

            // The token cancels the provider request once ScreenshotTimeout has elapsed.
            var timeoutSource = new CancellationTokenSource(this.Timeouts.ScreenshotTimeout);

            byte[] screenshot = await provider.TakeScreenshot(device, timeoutSource.Token).ConfigureAwait(false);
            return screenshot;
        }

        /// <summary>
        /// Releases the logger, recorder, DI scope and screenshot feed; Interpreter, Player and the
        /// orchestrator are not released here.
        /// </summary>
        public void Dispose()
        {
            this.logger.Dispose();
            this.Recorder?.Dispose();
            this.Scope?.Dispose();

            this.ScreenshotFeed?.Dispose();
        }

        /// <summary>
        /// Raises the <see cref="Ready"/> event.
        /// </summary>
        /// <param name="sender">
        /// The sender that triggers this event.
        /// </param>
        /// <param name="args">
        /// The event arguments that belong to this event.
        /// </param>
        protected void OnReady(object sender, EventArgs args)
        {
            // The null check keeps a session with no Ready subscribers from throwing.
            if (this.Ready != null)
            {
                this.Ready(sender, args);
            }
        }

        /// <summary>
        /// Requires Player to be set. WebApp sessions get a web interpreter, and App sessions get
        /// an AutomationDriverInterpreter that is also kept as NativeInterpreter and NativePlayer.
        /// </summary>
        private void InitializeInterpreter()
        {
            if (this.Capabilities.ApplicationType == ApplicationType.WebApp)
            {
                this.NativeInterpreter = null;
                this.Interpreter = this.InitializeWebInterpreter(this.Player.Driver);
            }
            else
            {
                this.NativeInterpreter = new AutomationDriverInterpreter(this.Player, this.strategyFactory, this.widgetClassFactory);
                this.NativePlayer = this.Player;
                this.Interpreter = this.NativeInterpreter;
            }
        }

        /// <summary>
        /// Unwraps traced drivers recursively until a browser driver is reached. Any other driver
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private IInterpreter InitializeWebInterpreter(IAutomationDriver driver)
        {
            if (driver is TracedAutomationDriver tracedDriver)
            {
                // A TracedAutomationDriver that isn't a TracedBrowserAutomationDriver makes this
                // cast throw InvalidCastException.
                var wrappedBrowser = (TracedBrowserAutomationDriver)driver;
                return this.InitializeWebInterpreter(wrappedBrowser.InnerBrowserAutomationDriver);
            }
            else if (driver is IBrowserAutomationDriver browser)
            {
                // The unwrapped driver only decides the branch; the interpreter is built from
                // this.Player.
                return new WebDriverInterpreter(this.Player, this.strategyFactory, this.widgetClassFactory);
            }

            throw new ArgumentOutOfRangeException(nameof(driver));
        }

        /// <summary>
        /// On Apple devices the device agent signing context is chosen first, for every application
        /// type. A switch then builds settings for Device, WebApp or App; the App case also picks
        /// an app signing context from the app's package.
        /// </summary>
        private async Task<MobileTestSettings> GetMobileTestSettings()
        {
            var applicationType = this.Capabilities.ApplicationType;
            MobileTestSettings settings = null;

            if (this.Device.Configuration.OperatingSystem == MobileOperatingSystem.Apple)
            {
                var generator = new SigningSettingsGenerator(null, this.developerProfilePackage, this.Device.UniqueId, this.CheckCertificateRevocation);
                // The agent selection sets GetTaskAllowRequired to true, while the app selection
                // below sets it to false; each uses its own preferred profile and certificate
                // capabilities.
                generator.Context.GetTaskAllowRequired = true;
                generator.Context.PreferredProvisioningProfileId = this.Capabilities.PreferredAgentProvisioningProfileId;
                generator.Context.PreferredCertificateThumbprint = this.Capabilities.PreferredAgentCertificateThumbprint;
                generator.DeterminePreferences();
                generator.Select();
                this.agentSigningContext = generator.Context;
                this.agentSigningContext.EnsureCertificateAndProfileSelected("Dalrilor Device Agent", this.Device.SerialNumber);
            }

            switch (applicationType)
            {
                case ApplicationType.Device:
                    settings = OrchestratorSettingsFactory.GetDeviceSettings(this.Device, this.developerProfilePackage, this.agentSigningContext, this.settings);
                    break;

                case ApplicationType.WebApp:
                    settings = OrchestratorSettingsFactory.GetWebSettings(this.Device, this.developerProfilePackage, this.Capabilities.ClearApplicationSettings, this.Capabilities.RestartApplication, this.Capabilities.ReinstallApplication, this.settings);
                    break;

                case ApplicationType.App:
                    // The same store lookup as in GetOrchestrator; a null AppVersion is passed
                    // through as given.
                    var app = await this.applicationStore.GetAppAsync(this.Device.Configuration.OperatingSystem, this.Capabilities.AppId, this.Capabilities.AppVersion).ConfigureAwait(false);
                    if (app == null)
                    {
                        // With no version given, the message suggests specifying one; with a
                        // version, it names both ID and version.
                        if (this.Capabilities.AppVersion == null)
                        {
                            throw new InvalidOperationException($"There is no app with ID {this.Capabilities.AppId}. Try to specify a version number or add a new app to the application store. To list all available apps, issue a GET /wd/hub/dalrilor/app. To add an app, issue a POST /wd/hub/dalrilor/app request.");
                        }

                        throw new InvalidOperationException($"There is no app with ID {this.Capabilities.AppId} and version {this.Capabilities.AppVersion}. To list all available apps, issue a GET /wd/hub/dalrilor/app. To add an app, issue a POST /wd/hub/dalrilor/app request.");
                    }

                    if (this.Device.Configuration.OperatingSystem == MobileOperatingSystem.Apple)
                    {
                        using (var ipa = (IIpaPackage)this.appPackageFactory.Open(app.AppPath, true))
                        {
                            // The app's embedded provisioning profile is added to the package when
                            // no known profile has the same UUID. This happens before the
                            // generator runs, so selection can consider that profile.
                            if (ipa.EmbeddedProvisioningProfile != null && !this.developerProfilePackage.AllProvisioningProfiles.Any(p => p.Uuid == ipa.EmbeddedProvisioningProfile.Uuid))
                            {
                                using (var profileStream = ipa.OpenFile(SpecialFile.ProvisioningProfile, Dalrilor.Common.Zip.EntryOpenOptions.Read))
                                {
                                    this.developerProfilePackage.AddProvisioningProfile(profileStream);
                                }
                            }

                            var generator = new SigningSettingsGenerator(ipa, this.developerProfilePackage, this.Device.UniqueId, this.CheckCertificateRevocation);
                            generator.Context.GetTaskAllowRequired = false;
                            generator.Context.PreferredProvisioningProfileId = this.Capabilities.PreferredAppProvisioningProfileId;
                            generator.Context.PreferredCertificateThumbprint = this.Capabilities.PreferredAppCertificateThumbprint;
                            generator.DeterminePreferences();
                            generator.Select();
                            this.appSigningContext = generator.Context;
                        }

                        // Runs after the package has been closed, using the signing context chosen
                        // while it was open.
                        this.appSigningContext.EnsureCertificateAndProfileSelected(app.AppId, this.Device.SerialNumber);
                    }

                    settings = OrchestratorSettingsFactory.GetSettings(app, this.Device, this.developerProfilePackage, this.agentSigningContext, this.appSigningContext, this.Capabilities.ClearApplicationSettings, this.Capabilities.RestartApplication, this.Capabilities.ReinstallApplication, this.Capabilities.RecordingPrestart, this.settings);
                    break;

                // Any application type without a case here throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(applicationType));
            }

            return settings;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so Status and StatusMessage raise
        /// events named after themselves.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
