namespace Dalrilor.WebDriver.State
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.DependencyInjection;
    using Dalrilor.Common;
    using Dalrilor.Common.AppPackages;
    using Dalrilor.iOS.Apps;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using Dalrilor.Runtime.ApplicationStorage;
    using Dalrilor.Runtime.Licensing;
    using Dalrilor.WebDriver.Logger;
    using Dalrilor.WebDriver.Strategies;

    /// <summary>
    /// Creates and manages <see cref="Session"/> objects.
    /// </summary>
    public class SessionFactory : ISessionFactory
    {
        private readonly IApplicationStore applicationStore;

        private readonly IDeviceProviderFactory deviceProviderFactory;
        private readonly AutomationOrchestratorFactory automationOrchestratorFactory;
        private readonly IAppPackageFactory appPackageFactory;
        private readonly ISettings settings;
        private readonly StrategyFactory strategyFactory;
        private IServiceScopeFactory serviceScopeFactory;
        private IMonitoring monitoring;
        private IDeveloperProfilePackage developerProfilePackage;
        private IApplicationRunner applicationRunner;
        private WidgetClassFactory widgetClassFactory;

        /// <summary>
        /// allSessions and observableSessions hold the same IDs. Create adds to both under
        /// sessionsLock, and Delete and Clear remove from both.
        /// </summary>
        private readonly Dictionary<Guid, Session> allSessions = new Dictionary<Guid, Session>();
        private readonly ObservableCollection<Guid> observableSessions = new ObservableCollection<Guid>();
        private readonly object sessionsLock = new object();

        public SessionFactory(IApplicationStore applicationStore, IDeveloperProfilePackage developerProfilePackage, IServiceScopeFactory serviceScopeFactory, IMonitoring monitoring, IApplicationRunner applicationRunner, IDeviceProviderFactory deviceProviderFactory, AutomationOrchestratorFactory automationOrchestratorFactory, IAppPackageFactory appPackageFactory, ISettings settings, WidgetClassFactory widgetClassFactory, StrategyFactory strategyFactory)
        {
            if (applicationStore == null)
            {
                throw new ArgumentNullException(nameof(applicationStore));
            }

            if (widgetClassFactory == null)
            {
                throw new ArgumentNullException(nameof(widgetClassFactory));
            }

            if (strategyFactory == null)
            {
                throw new ArgumentNullException(nameof(strategyFactory));
            }

            this.applicationStore = applicationStore;
            // Callers can replace this per instance to control how Start is run.
            this.StartSessionBackgroundTask = SessionFactory.DefaultStartSessionBackgroundTask;

            this.serviceScopeFactory = serviceScopeFactory;
            this.monitoring = monitoring;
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
        /// Gets or sets a <see cref="Func{T, TResult}"/> that creates a background task that will start a session.
        /// </summary>
        public Func<Session, Task> StartSessionBackgroundTask { get; set; }

        /// <summary>
        /// Gets a collection of <see cref="Session"/> objects that contains all the sessions that are managed by this
        /// <see cref="SessionFactory"/>.
        /// </summary>
        public ReadOnlyDictionary<Guid, Session> Sessions
        {
            get
            {
                lock (this.sessionsLock)
                {
                    return new ReadOnlyDictionary<Guid, Session>(new Dictionary<Guid, Session>(this.allSessions));
                }
            }
        }

        /// <summary>
        /// Wraps the live collection, so observers see later additions and removals. A new wrapper
        /// is returned on every read.
        /// </summary>
        public ReadOnlyObservableCollection<Guid> ObservableSessions => new ReadOnlyObservableCollection<Guid>(this.observableSessions);

        /// <summary>
        /// Creates a new <see cref="Session"/> for the device which is identified by the given device ID.
        /// </summary>
        /// <param name="device">
        /// The device on which to run the default application in this session.
        /// </param>
        /// <param name="sessionId">
        /// The ID to use for the new session.
        /// </param>
        /// <param name="applicationType">
        /// The type of application to start in this session.
        /// </param>
        /// <returns>
        /// The <see cref="Session"/> object which represents this device.
        /// </returns>
        public Session Create(IDevice device, Guid sessionId, ApplicationType applicationType)
        {
            Session session = null;

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (device.ProviderId == Guid.Empty || string.IsNullOrEmpty(device.UniqueId))
            {
                throw new ArgumentOutOfRangeException(nameof(device));
            }

            // The concurrent count is the sessions currently Running plus the one being created;
            // with 2 running, 3 is tracked. It is taken under its own short hold of the lock.
            if (monitoring != null)
            {
                Session[] concurrentSessions;
                lock (this.sessionsLock)
                {
                    concurrentSessions = this.allSessions.Values.Where(s => s.Status == SessionStatus.Running).ToArray();
                }

                monitoring.TrackFeatureValue("Sessions.ConcurrentSessions", concurrentSessions.Length + 1);

                monitoring.TrackFeature($"OperatingSystem.{device.Configuration.OperatingSystem}");
                monitoring.TrackFeature($"OperatingSystem.{device.Configuration.OperatingSystem}.{device.Configuration.OperatingSystemVersion}");
                monitoring.TrackFeature($"DeviceProvider.{device.ProviderId}");
                monitoring.TrackFeature("Device." + device.Manufacturer);
                monitoring.TrackFeature("Device." + device.Manufacturer + "." + device.Model);
                monitoring.TrackFeature("Device." + device.Manufacturer + "." + device.Model + "." + device.SerialNumber);
            }

            lock (this.sessionsLock)
            {
                // A session on the same device (same UniqueId and ProviderId) blocks a new one
                // unless it ended in DeployFailed or StopFailed. Device sessions and other
                // sessions are checked separately, so one of each can coexist on a device.
                Session[] runningSessions = this.allSessions.Values.Where(s => s.Status != SessionStatus.DeployFailed &&
                                                                        s.Status != SessionStatus.StopFailed && s.Device != null &&
                                                                        s.Device.UniqueId == device.UniqueId && s.Device.ProviderId == device.ProviderId).ToArray();

                if (applicationType == ApplicationType.Device)
                {
                    runningSessions = runningSessions.Where(s => s.Capabilities.ApplicationType == ApplicationType.Device).ToArray();
                }
                else
                {
                    runningSessions = runningSessions.Where(s => s.Capabilities.ApplicationType != ApplicationType.Device).ToArray();
                }

                if (runningSessions.Any())
                {
                    var sessionIds = string.Join(", ", runningSessions.Select(s => s.Id.ToString()));
                    throw new InvalidOperationException($"A session is already running on the device {device}. The session ID was {sessionIds}. Delete that session before creating a new one.");
                }

                // With no scope factory, or no ITestLogger registered in the scope, the session
                // logs to a NoOpTestLogger.
                var scope = this.serviceScopeFactory?.CreateScope();

                var logger = scope?.ServiceProvider.GetService<ITestLogger>();

                if (logger == null)
                {
                    logger = new NoOpTestLogger();
                }

                // The session is registered before its capabilities are set or it is started, so
                // it blocks the device from this point on.
                session = new Session(sessionId, this.applicationStore, logger, this.developerProfilePackage, this.applicationRunner, this.deviceProviderFactory, this.automationOrchestratorFactory, this.appPackageFactory, this.settings, this.widgetClassFactory, this.strategyFactory)
                {
                    Device = device,
                    Scope = scope,
                };

                this.allSessions.Add(session.Id, session);
                this.observableSessions.Add(session.Id);
            }

            return session;
        }

        /// <summary>
        /// Stops the app, or disposes the interpreter when there is no AppId. Then it stops the
        /// device if the provider supports it, and only then unregisters the session. On failure
        /// the session stays registered with StopFailed. In every case the session is disposed
        /// afterwards.
        /// </summary>
        public async Task Delete(Session session, CancellationToken cancellationToken)
        {
            var progress = new SessionProgress(session);

            session.Status = SessionStatus.Stopping;
            session.StatusMessage = "The application is being stopped";
            SessionEventSource.Instance.StoppingSession(session.Id);
            progress.Report(session.StatusMessage);

            try
            {
                var device = session.Device;
                var provider = session.DeviceProvider;

                // May build the orchestrator lazily through GetOrchestrator if the session has
                // none.
                if (session.Capabilities.AppId != null)
                {
                    var orchestrator = await session.GetOrchestrator().ConfigureAwait(false);
                    await orchestrator.StopApp(session.Device, session.ApplicationDetails.EndPoints, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // Without an AppId, the interpreter itself is disposed.
                    session.Interpreter.Dispose();
                }
                
                if (provider.CanStopStartDevices)
                {
                    await provider.StopDeviceAsync(device, cancellationToken).ConfigureAwait(false);
                }

                // Reached only when stopping succeeded. A failed stop leaves the ID in both
                // collections.
                lock (this.sessionsLock)
                {
                    this.allSessions.Remove(session.Id);
                    this.observableSessions.Remove(session.Id);
                }
            }
            catch (Exception ex)
            {
                session.Logger.SessionRuntimeException(session.Id, ex);
                SessionEventSource.Instance.DeleteSessionFailed(session.Id, ex.Message, ex.StackTrace);

                session.Status = SessionStatus.StopFailed;
                session.StatusMessage = ex.Message;
                progress.ReportIfNotNull(ex.Message);
            }
            finally
            {
                // Runs on success and failure alike, so a StopFailed session stays listed but
                // already disposed.
                session?.Logger?.SessionCompleted(session.Id);
                SessionEventSource.Instance.StoppedSession(session.Id);
                session?.Dispose();
            }
        }

        /// <summary>
        /// Forgets all sessions without stopping or disposing them.
        /// </summary>
        internal void Clear()
        {
            this.allSessions.Clear();
            this.observableSessions.Clear();
        }

        /// <summary>
        /// Gets or sets a method that performs the actual work related to starting a new session in a background
        /// task. This value can be set to delay the start of the session.
        /// </summary>
        /// <remarks>
        /// This method should only be used for testing purposes - to delay the start of a session in order to
        /// simulate an application which is slow to start.
        /// </remarks>
        public static Func<Session, Task> DefaultStartSessionBackgroundTask { get; set; } = s => s.Start(CancellationToken.None);
    }
}
