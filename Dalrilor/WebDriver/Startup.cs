/*
 * Sets up the ASP.NET Core host of the WebDriver server. ConfigureServices fills the container
 * with settings, app package factories, device providers, automation orchestrators, session state,
 * the test logger and the MVC filters. Configure then migrates the test log database and maps the
 * routes. Services registered through factory lambdas are built only when first resolved, and they
 * pull their dependencies from the same container, so the IpaPackageFactory they share is one
 * instance. The static FrontendEnabled flag must be set before Configure runs, because Configure
 * reads it to decide whether the conventional Dashboard route is mapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Common.AppPackages;
using Dalrilor.Automation.Calabash.iOS;
using Dalrilor.Common.Licensing;
using Dalrilor.Devices.Android;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.CodeSigning;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Android;
using Dalrilor.Runtime.iOS;
using Dalrilor.Runtime.ApplicationStorage;
using Dalrilor.Runtime.Licensing;
using Dalrilor.WebDriver.Backend.Dal;
using Dalrilor.WebDriver.Logger;
using Dalrilor.WebDriver.Models;
using Dalrilor.WebDriver.State;
using Dalrilor.WebDriver.Strategies;
using Dalrilor.Widgets;

namespace Dalrilor.WebDriver
{
    /// <summary>
    /// Registers the services the controllers, filters and VNC sessions take, and the MVC pipeline
    /// with its routes. The <see cref="ConfigSettings"/> come from the <see cref="WebDriverRunner"/>
    /// that builds the host.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Home and Dashboard pages are routed. Set by
        /// <see cref="WebDriverRunner"/> before the host is built.
        /// </summary>
        public static bool FrontendEnabled { get; set; }

        private readonly ConfigSettings settings;

        public Startup(ConfigSettings settings)
        {
            this.settings = settings;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            var settings = this.settings;

            services.AddSingleton<ISettings>(settings);
            services.AddSingleton(new LicenseInformation(settings.GetLicensePaths()));
            services.AddSingleton(CreateWidgetClassFactory());
            services.AddSingleton<IDeveloperProfilePackage>(provider => OpenDeveloperProfilePackage(settings));
            services.AddSingleton<ITestServerStore>(new TestServerStore(settings));
            services.AddSingleton<IMonitoring, NoOpMonitoring>();

            // The concrete factory is registered once, and the next line forwards the interface to
            // that same singleton. As a result, CreateDeviceAgentInstaller and the
            // AppPackageFactory list hold one IPA factory, not two.
            services.AddSingleton<IpaPackageFactory>();
            services.AddSingleton<IOsAppPackageFactory>(provider => provider.GetRequiredService<IpaPackageFactory>());
            services.AddSingleton<IOsAppPackageFactory, ApkPackageFactory>();
            // GetServices returns every IOsAppPackageFactory registration, so AppPackageFactory
            // receives both the IPA and the APK factory, in registration order.
            services.AddSingleton<IAppPackageFactory>(provider => new AppPackageFactory(provider.GetServices<IOsAppPackageFactory>()));
            services.AddSingleton<IApplicationStore>(provider => new ApplicationStore(settings, provider.GetRequiredService<IAppPackageFactory>()));

            // CreateDeviceProviders is an iterator, so the providers are created only when
            // DeviceProviderFactory enumerates the sequence. Each further enumeration runs the
            // iterator again and creates new providers.
            services.AddSingleton<IDeviceProviderFactory>(provider => new DeviceProviderFactory(CreateDeviceProviders(settings, provider.GetRequiredService<ILoggerFactory>()), settings));
            // Transient, so every resolve of VncSession yields a new instance.
            services.AddTransient<VncSession>();

            // Two orchestrators share this interface. Resolving a single IAutomationOrchestrator
            // returns the last registration (Android), while an IEnumerable of them returns both.
            services.AddSingleton<IAutomationOrchestrator>(provider => new Dalrilor.Automation.Calabash.iOS.Orchestrator(
                provider.GetRequiredService<LicenseInformation>(),
                provider.GetRequiredService<ITestServerStore>(),
                provider.GetRequiredService<IDeviceProviderFactory>(),
                CreateDeviceAgentInstaller(provider, settings),
                provider.GetRequiredService<WidgetClassFactory>(),
                null));
            services.AddSingleton<IAutomationOrchestrator, Dalrilor.Automation.Calabash.Android.Orchestrator>();
            services.AddSingleton<AutomationOrchestratorFactory>();
            services.AddSingleton<IApplicationRunner, ApplicationRunner>();
            services.AddSingleton<ISessionFactory, SessionFactory>();
            services.AddSingleton<Status>();

            services.AddSingleton(new StrategyFactory(new IStrategy[] { new ClassNameStrategy(), new CssStrategy(), new IdStrategy(), new LinkTextStrategy(), new XPathStrategy() }));

            services.AddTestLogDatabase(settings);
            // Scoped, so each request gets its own TestLogger.
            services.AddScoped<ITestLogger, TestLogger>();

            // The filters are registered in the container so that it can supply their constructor
            // arguments, such as the ISessionFactory the two session filters require.
            services.AddSingleton<WebDriverResponseActionFilter>();
            services.AddSingleton<WebDriverExceptionFilter>();
            services.AddSingleton<WebDriverResponseOnDemandActionFilter>();
            services.AddSingleton<WebDriverExceptionOnDemandFilter>();
            services.AddSingleton<RequiresValidSessionFilterAttribute>();
            services.AddSingleton<RequiresRunningSessionFilterAttribute>();

            // Applications and developer disks are uploaded as large multipart bodies.
            services.Configure<FormOptions>(options => options.MultipartBodyLengthLimit = long.MaxValue);
            // Setting this to null removes Kestrel's own body size cap, which is 30,000,000 bytes
            // by default. Without it, Kestrel would reject a large upload before the form limit
            // above is ever applied.
            services.Configure<KestrelServerOptions>(options => options.Limits.MaxRequestBodySize = null);

            // Newtonsoft.Json is needed because the models name their JSON fields with Newtonsoft
            // JsonProperty attributes and convert enums with StringEnumConverter.
            services.AddControllersWithViews()
                .AddNewtonsoftJson();
        }

        public void Configure(IApplicationBuilder app)
        {
            // The migration runs before routing is set up, so the database schema is current
            // before any request reaches a controller.
            app.ApplicationServices.MigrateTestLogDatabase();

            app.UseRouting();
            app.UseEndpoints(endpoints =>
            {
                // This maps the attribute-routed controllers. It happens whether or not the
                // frontend is enabled.
                endpoints.MapControllers();

                if (FrontendEnabled)
                {
                    // With this route, an empty path goes to Dashboard/Index.
                    endpoints.MapControllerRoute("default", "{controller=Dashboard}/{action=Index}/{id?}");
                }
            });
        }

        private static IEnumerable<IDeviceProvider> CreateDeviceProviders(ConfigSettings settings, ILoggerFactory loggerFactory)
        {
            // The server starts adb itself where the settings name an adb binary; otherwise it uses
            // the adb server that runs on this machine.
            IAndroidDeviceProvider android = new LocalDeviceProvider(!File.Exists(settings.AndroidAdbPath), "127.0.0.1", settings);
            IiOSDeviceProvider iOS = new Dalrilor.Devices.iOS.DeviceProvider(settings, loggerFactory);

            // When tracing is on, each provider is wrapped in its traced variant. Otherwise the
            // plain provider is yielded. Android is always yielded first and iOS second.
            yield return settings.TracingEnabled ? new TracedAndroidDeviceProvider(android) : android;
            yield return settings.TracingEnabled ? new TracediOSDeviceProvider(iOS) : iOS;
        }

        /// <summary>
        /// Creates the installer of the iOS device agent; it reaches usbmuxd the way the iOS device
        /// provider does (over TCP when <see cref="ConfigSettings.UsbMuxerHost"/> is set).
        /// </summary>
        private static DeviceAgentInstaller CreateDeviceAgentInstaller(IServiceProvider provider, ConfigSettings settings)
        {
            var ipaPackageFactory = provider.GetRequiredService<IpaPackageFactory>();
            // When UsbMuxerHost is unset, ForceTcp is false and MuxerHost falls back to
            // MuxerDeviceClient.DefaultMuxerHost. When it is set, TCP is forced to that host.
            var managedContext = new ManagedContext(provider.GetRequiredService<ILoggerFactory>())
            {
                ForceTcp = settings.UsbMuxerHost != null,
                MuxerHost = settings.UsbMuxerHost ?? MuxerDeviceClient.DefaultMuxerHost,
            };

            return new DeviceAgentInstaller(
                provider.GetRequiredService<ITestServerStore>(),
                new WebDriverAgentBuilder(ipaPackageFactory),
                provider.GetRequiredService<IDeveloperProfilePackage>(),
                managedContext,
                ipaPackageFactory,
                new IpaSignerFactory(),
                settings,
                provider.GetRequiredService<LicenseInformation>());
        }

        private static WidgetClassFactory CreateWidgetClassFactory()
        {
            // All four widget providers load into one shared factory, which the iOS orchestrator
            // also receives.
            var factory = new WidgetClassFactory();
            new AndroidWidgetProvider().Load(factory);
            new iOSWidgetProvider().Load(factory);
            new HtmlWidgetProvider().Load(factory);
            new GroupWidgetProvider().Load(factory);
            return factory;
        }

        /// <summary>
        /// No setting names the developer profile, so it lives in the local data folder; an empty
        /// package is created on first use.
        /// </summary>
        private static IDeveloperProfilePackage OpenDeveloperProfilePackage(ConfigSettings settings)
        {
            // LocalAppData is joined with a fixed file name; for example, a folder /data gives
            // /data/Dalrilor.developerprofile.
            string path = Path.Combine(settings.LocalAppData, "Dalrilor.developerprofile");

            if (!File.Exists(path))
            {
                // The using block closes the new file before Open reads it below.
                using (Stream stream = File.Create(path))
                {
                    Dalrilor.Common.Zip.ZipArchiveFactory.Create(stream).Dispose();
                }
            }

            // This runs inside the singleton factory lambda, so the file is checked, created and
            // opened the first time the package is resolved, not at startup.
            return new DeveloperProfilePackageFactory().Open(path, settings.DeveloperProfilePassword, false);
        }
    }
}
