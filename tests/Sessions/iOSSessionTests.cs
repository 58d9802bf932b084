/*
 * Runs a real Kestrel host wired by Startup, with ServicesFilter replacing the device provider
 * factory and developer profile. A local DeviceStandIn plays the device that DeviceProvider
 * reaches through the usbmuxd host setting. The test uploads an IPA, logs and creates a session
 * the same way CreateSession does, and awaits the background start. It then checks that the
 * session failed at deploy with an unknown-issuer message, that no app landed on the device and
 * that the test server port never opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dalrilor.Common.Zip;
using Dalrilor.Devices.iOS;
using Dalrilor.iOS.Apps;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.ApplicationStorage;
using Dalrilor.Runtime.TestExecution;
using Dalrilor.WebDriver.Logger;
using Dalrilor.WebDriver.Models;
using Dalrilor.WebDriver.State;
using Dalrilor.WebDriver.Tests.iOS;
using iOSDevice;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Sessions
{
    /// <summary>
    /// A native-app session on the iOS device stand-in, in the server as Startup wires it (only the
    /// iOS provider talks to the usbmuxd stand-in and the developer profile holds an identity and a
    /// profile listing the stand-in), created as CreateSession does after its licence check. The
    /// runner's settings check wants an identity issued by Apple whose revocation status Apple's
    /// responder confirms, and the orchestrator's PrepareApp checks the licence, so no session here
    /// gets as far as signing.
    /// </summary>
    [Collection("usbmuxd stand-in")]
    public sealed class iOSSessionTests
    {
        [Fact]
        public async Task AnIdentityNotIssuedByAppleStopsTheSessionBeforeTheAppIsSignedOrInstalled()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // Binding to port 0 makes the OS choose a free loopback port. Stopping the listener
            // releases it for Kestrel to bind below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // WebDriverUrl and UseUrls share that port, LocalAppData points into the temporary
            // directory, and UsbMuxerHost sends the provider to the loopback listener that the
            // object from DeviceStandIn.Start opens.
            File.WriteAllText(Path.Combine(dir, "appsettings.json"), $"{{ \"WebDriverUrl\": \"http://127.0.0.1:{port}/\", \"LocalAppData\": \"{dir}\", \"CommandTemplatesPath\": \"Commands.json\", \"UsbMuxerHost\": \"127.0.0.1\" }}");
            var settings = new ConfigSettings(Path.Combine(dir, "appsettings.json"));

            using (var standIn = DeviceStandIn.Start(new IPEndPoint(IPAddress.Loopback, DeviceStandIn.DefaultPort)))
            using (var provider = new DeviceProvider(settings, NullLoggerFactory.Instance))
            using (var identity = IpaSignerTests.CreateIdentity("Apple Development: Jane (TEAM123456)"))
            using (var profiles = new MemoryStream())
            {
                // Writes an empty archive into the stream so that DeveloperProfilePackage has a
                // package to open and add to.
                ZipArchiveFactory.Create(profiles).Dispose();
                var developerProfile = new DeveloperProfilePackage(profiles, "secret", false);
                developerProfile.AddCertificate(identity);
                // The provisioning profile is signed by the same identity and lists the device's
                // Udid, so the profile itself matches the device and the failure comes from the
                // identity's issuer.
                developerProfile.AddProvisioningProfile(new MemoryStream(IpaSignerTests.CreateSignedProfile(identity, device: standIn.State.Udid)));

                // The filter added last supplies the provider factory and profile that Startup's
                // own services will resolve.
                var host = new WebHostBuilder()
                    .UseKestrel()
                    .ConfigureServices(services => services.AddSingleton(settings))
                    .UseStartup<Startup>()
                    .ConfigureServices(services => services.AddSingleton<IStartupConfigureServicesFilter>(new ServicesFilter(provider, developerProfile, settings)))
                    .UseUrls($"http://127.0.0.1:{port}/")
                    .Build();
                using (host)
                {
                    host.Start();
                    var store = host.Services.GetRequiredService<IApplicationStore>();
                    // The upload holds the app whose bundle id, com.example.store, the session
                    // requests below.
                    await store.AddAsync(new MemoryStream(IpaSignerTests.SignableIpa()), "Store.ipa");
                    var device = provider.Devices.Single();
                    var sessions = host.Services.GetRequiredService<ISessionFactory>();
                    var sessionId = Guid.NewGuid();
                    using (var scope = host.Services.CreateScope())
                    {
                        var logger = scope.ServiceProvider.GetRequiredService<ITestLogger>();
                        // Logs the session as created for the app found by operating system and
                        // bundle id, then binds the logger entry to sessionId. The session is
                        // created afterwards, under that id.
                        logger.AddSessionGuid(logger.SessionCreating(await store.GetAppAsync(device.Configuration.OperatingSystem, "com.example.store", null), device), sessionId);
                    }

                    var session = sessions.Create(device, sessionId, ApplicationType.App);
                    session.Capabilities = new Capabilities { DeviceId = device.UniqueId, ProviderId = device.ProviderId, AppId = "com.example.store", ApplicationType = ApplicationType.App };
                    session.Device = device;
                    session.CheckCertificateRevocation = false; // The test identity signs itself; no issuer answers for it.
                    // Awaiting the background task means Status and StatusMessage hold their final
                    // values for the asserts.
                    await sessions.StartSessionBackgroundTask(session);

                    // DeployFailed, the absent app and the closed test server port together show
                    // that the run stopped before install and before the test server started.
                    Assert.Equal(SessionStatus.DeployFailed, session.Status);
                    Assert.True(session.StatusMessage.Contains("The issuer of the certificate CN=Apple Development: Jane (TEAM123456) is not known", StringComparison.Ordinal), session.StatusMessage);
                    Assert.DoesNotContain("com.example.store", standIn.State.Apps.Keys);
                    Assert.False(provider.IsPortOpen(device, TestServer.Port));
                }
            }

            // Runs after the host, provider and device have been disposed, so nothing is still
            // using the directory.
            Directory.Delete(dir, true);
        }

#pragma warning disable CS0618 // The filter is how a test replaces a service that Startup registers.
        /// <summary>
        /// A startup services filter that adds its registrations after Startup's own.
        /// </summary>
        private sealed class ServicesFilter : IStartupConfigureServicesFilter
        {
            private readonly DeviceProvider provider;
            private readonly IDeveloperProfilePackage developerProfile;
            private readonly ConfigSettings settings;

            public ServicesFilter(DeviceProvider provider, IDeveloperProfilePackage developerProfile, ConfigSettings settings)
            {
                this.provider = provider;
                this.developerProfile = developerProfile;
                this.settings = settings;
            }

            public Action<IServiceCollection> ConfigureServices(Action<IServiceCollection> next)
            {
                return services =>
                {
                    // Calling next first lets Startup register its services before these two
                    // singletons are added. The later registrations of each service type are the
                    // ones that GetRequiredService resolves.
                    next(services);
                    services.AddSingleton<IDeviceProviderFactory>(new DeviceProviderFactory(new IDeviceProvider[] { this.provider }, this.settings));
                    services.AddSingleton(this.developerProfile);
                };
            }
        }
#pragma warning restore CS0618
    }
}
