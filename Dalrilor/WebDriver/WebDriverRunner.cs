/*
 * Hosts the WebDriver HTTP service in Kestrel and, when enabled, a VNC listener beside it. Start
 * first sets up file logging and error reporting, copies developer disk images and loads GDI+,
 * then builds and starts the web host with the ConfigSettings registered as a singleton. The VNC
 * loop resolves each session from that host's services, so it is only started after the host
 * starts. Dispose disposes the host, then cancels and stops the listener. A blocked-assembly
 * failure during setup is reported on the console, and Start returns without starting anything.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.CommandLineUtils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NetEscapades.Extensions.Logging.RollingFile;
using Dalrilor.Common;
using Dalrilor.Common.IO;
using Dalrilor.Common.Logging;
using Dalrilor.Runtime;
using Dalrilor.WebDriver.Interpreters;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.WebDriver
{
    public class WebDriverRunner : IDisposable
    {
        /// <summary>
        /// The same instance is registered as a singleton in the host's services, so code resolved
        /// there reads these settings.
        /// </summary>
        private readonly ConfigSettings settings;
        private readonly Collection<VncSession> vncSessions = new Collection<VncSession>();
        /// <summary>
        /// These three fields are set together in Start only when VNC is enabled and cleared
        /// together in Dispose, which takes a non-null vncTask as the sign that the other two
        /// exist.
        /// </summary>
        private TcpListener vncListener;
        private CancellationTokenSource vncCancellationToken;
        private Task vncTask;

        private IWebHost host;

        /// <summary>
        /// Set just before the host starts and reset by StopDalrilor when Dispose runs.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// One file-logging provider per log kind, each created by EnableLogging and left null when
        /// its mode or LogDirectory is not set.
        /// </summary>
        private ServiceProvider tracingServiceProvider;
        private ServiceProvider loggingServiceProvider;

        public WebDriverRunner()
            : this(new ConfigSettings())
        { }

        public WebDriverRunner(ConfigSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            this.settings = settings;
            // Copied once, so later changes to settings.WebDriverUrl do not change the address
            // given to UseUrls.
            this.Url = this.settings.WebDriverUrl;
        }

        public string Url { get; private set; }

        public void Start()
        {
            try
            {
                this.StartDalrilor();
            }
            catch (TypeInitializationException tie)
            {
                // Matches only a FileLoadException that wraps a NotSupportedException with this
                // HResult; any other type initialization failure is rethrown.
                if (tie.InnerException is FileLoadException
                    && tie.InnerException.InnerException is NotSupportedException
                    && tie.InnerException.InnerException.HResult == -2146233067 /* E_BLOCKED_ASSEMBLY */)
                {
                    Console.Error.WriteLine("Error: Could not load the Dalrilor software. If you downloaded Dalrilor from the Internet, make sure you right-click the Dalrilor .zip file, select Properties, select Unblock and click Apply before unzipping the .zip file");
                    // Returning here leaves host and vncTask null, so a later Dispose only runs
                    // StopDalrilor.
                    return;
                }
                else
                {
                    throw;
                }
            }

            // These steps run after logging is set up and before the web host is built.
            Dalrilor.Devices.iOS.DeveloperImage.CopyDeveloperDiskImages(this.settings.DeveloperDiskDir);
            GdiPlusLoader.LoadDylib();

            // Building the host does not bind the address yet; that happens in host.Start below.
            this.host = new WebHostBuilder()
                    .UseKestrel()
                    .UseContentRoot(Directory.GetCurrentDirectory())
                    .ConfigureServices(services => services.AddSingleton(this.settings))
                    .UseStartup<Startup>()
                    .UseUrls(this.Url)
                    .Build();

            // Set before host.Start, so StopDalrilor treats the runner as initialized even if Start
            // throws.
            this.initialized = true;

            try
            {
                this.host.Start();
            }
            catch (IOException)
            {
                // An IOException from Start is reported as another instance already running, and
                // the exception still propagates to the caller.
                Console.Error.WriteLine("Error: Please close the other running Dalrilor WebDriver service.");
                throw;
            }

            // Start the VNC server
            if (this.settings.VncServerEnabled)
            {
                // Reached only after the host started, so a failed host start leaves no listener
                // open.
                this.vncListener = new TcpListener(IPAddress.Any, this.settings.VncServerPort);
                this.vncListener.Start();

                this.vncCancellationToken = new CancellationTokenSource();
                // VncTask yields at once, so this returns a running task without blocking Start.
                this.vncTask = this.VncTask(this.vncCancellationToken.Token);
            }
        }

        public void Dispose()
        {
            this.StopDalrilor();

            if (this.host != null)
            {
                this.host.Dispose();
                this.host = null;
            }

            if (this.vncTask != null)
            {
                // AcceptTcpClientAsync takes no token, so cancelling alone does not end a pending
                // accept; stopping the listener is what ends that wait.
                this.vncCancellationToken.Cancel();
                this.vncListener.Stop();

                this.vncCancellationToken = null;
                this.vncTask = null;
                this.vncListener = null;
            }
        }

        private async Task VncTask(CancellationToken cancellationToken)
        {
            // Hands the task back to Start before the accept loop begins.
            await Task.Yield();

            while (!cancellationToken.IsCancellationRequested)
            {
                // ConfigureAwait(false) lets the loop go on without returning to the context that
                // started it.
                var tcpClient = await this.vncListener.AcceptTcpClientAsync().ConfigureAwait(false);

                // Instantiate a new VNC client. We need to use a service provider
                // to do that, since VncSession has a number of dependencies that
                // need to be resolved.
                var vncSession = (VncSession)this.host.Services.GetService(typeof(VncSession));

                vncSession.Start(tcpClient);
                this.vncSessions.Add(vncSession);
            }
        }

        private void StartDalrilor()
        {
            try
            {
                // Logging is configured before ErrorEventSource is initialized.
                this.EnableLogging(this.settings);
                Startup.FrontendEnabled = this.settings.FrontendEnabled;

                // Log any unhandled exceptions to the Event Log
                ErrorEventSource.Initialize();
            }
            catch (TypeInitializationException tie)
            {
                // When the failing initializer scanned types, the real causes are in
                // LoaderExceptions, so each one is printed before rethrowing.
                if (tie.InnerException is ReflectionTypeLoadException)
                {
                    var rte = (ReflectionTypeLoadException)tie.InnerException;
                    foreach (var le in rte.LoaderExceptions)
                        Console.Error.WriteLine(le.Message);
                }

                // Rethrowing without an operand keeps the original stack trace, and the catch in
                // Start then checks it for the blocked-assembly case.
                throw;
            }
        }

        private void StopDalrilor()
        {
            if (this.initialized)
            {
                this.initialized = false;
            }
        }

        private void EnableLogging(ConfigSettings settings)
        {
            // Debug logs and traces use separate file providers with their own file names and size
            // limits; each needs LogDirectory, and both can be active at the same time.
            if (settings.DebugMode && settings.LogDirectory != null)
            {
                var serviceProvider = new ServiceCollection()
                    .AddLogging(builder => builder.AddFile(options =>
                    {
                        // The provider appends the date and the extension, for example
                        // "Dalrilor.WebDriver.Host.log." plus the date plus ".log".
                        options.FileName = "Dalrilor.WebDriver.Host.log.";
                        options.LogDirectory = settings.LogDirectory;
                        // 1024 × 1024 × 10 = 10,485,760 bytes per file, while
                        // RetainedFileCountLimit caps how many files are kept.
                        options.FileSizeLimit = 1024 * 1024 * 10;
                        options.Extension = "log";
                        options.Periodicity = PeriodicityOptions.Daily;
                        options.RetainedFileCountLimit = settings.LogMaxFileCount;
                    }))
                .BuildServiceProvider();

                // Stored so the provider and the file loggers it owns stay referenced for the
                // runner's lifetime.
                this.loggingServiceProvider = serviceProvider;

                // Initialize the logging system
                var loggerFactory = serviceProvider.GetService<ILoggerFactory>();

                // Each subsystem's event sources take loggers from this one factory, so all debug
                // output goes to the same log files.
                Automation.AutomationEventSources.Initialize(loggerFactory);
                iOS.CodeSigning.CodeSignEventSources.Initialize(loggerFactory);
                IOEventSources.Initialize(loggerFactory);
                CommonEventSources.Initialize(loggerFactory);
                Runtime.RuntimeEventSources.Initialize(loggerFactory);
                WebDriverEventSources.Initialize(loggerFactory);
                InterpreterEventSources.Initialize(loggerFactory);
                Devices.DevicesEventSources.Initialize(loggerFactory);
                iOS.Instruments.InstrumentsEventSources.Initialize(loggerFactory);
            }

            if (settings.TracingEnabled && settings.LogDirectory != null)
            {
                var serviceProvider = new ServiceCollection()
                    .AddLogging(builder => builder.AddFile(options =>
                    {
                        options.FileName = "Dalrilor.WebDriver.Host.trace.";
                        options.LogDirectory = settings.LogDirectory;
                        // 1024 × 1024 × 5 = 5,242,880 bytes, half the debug log's limit.
                        options.FileSizeLimit = 1024 * 1024 * 5; // Traces are smaller than error messages
                        options.Extension = "log";
                        options.Periodicity = PeriodicityOptions.Daily;
                        options.RetainedFileCountLimit = settings.LogMaxFileCount;
                    }))
                .BuildServiceProvider();

                this.tracingServiceProvider = serviceProvider;

                // Initialize the logging system
                var loggerFactory = serviceProvider.GetService<ILoggerFactory>();
                // Only the request and response trace source uses this factory, which keeps traces
                // apart from the debug log.
                WebDriverEventSources.InitializeTraces(loggerFactory);
            }
        }
    }
}
