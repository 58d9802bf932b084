using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Devices.Android;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.ApplicationStorage;
using Dalrilor.Stubs.AndroidDevice;
using Dalrilor.WebDriver.Backend;
using Dalrilor.WebDriver.Backend.Dal;
using Dalrilor.Runtime.TestExecution;
using Dalrilor.WebDriver.Interpreters;
using Dalrilor.WebDriver.Interpreters.Interpreters;
using Dalrilor.WebDriver.Logger;
using Dalrilor.WebDriver.Strategies;
using Dalrilor.WebDriver.Models;
using Dalrilor.WebDriver.State;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Sessions
{
    /// <summary>
    /// A native-app session on the adb and test-server stand-ins, in the server as Startup wires it
    /// (only the Android provider talks to the stand-in's free port instead of 5037). The session is
    /// created as CreateSession does after its licence check; every other route goes over HTTP.
    /// </summary>
    public sealed class AndroidSessionTests : IClassFixture<AndroidSessionTests.Server>
    {
        /// <summary>
        /// xUnit shares this fixture across every test in the class, so state one test leaves, such
        /// as orientation or map zoom, is seen by the next.
        /// </summary>
        private readonly Server server;

        public AndroidSessionTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Every helper sends through this one client, whose base address is the server's loopback
        /// URL.
        /// </summary>
        private HttpClient Client => this.server.Client;

        [Fact]
        public async Task CreatingASessionOverHttpAnswersTheLicenceRefusal()
        {
            var response = await this.Client.PostAsync("wd/hub/session", Json(new JObject { ["desiredCapabilities"] = new JObject { ["deviceId"] = this.server.Device.UniqueId, ["appId"] = "com.example.droid", ["applicationType"] = "App" } }));
            Assert.Contains("licen", await response.Content.ReadAsStringAsync(), StringComparison.OrdinalIgnoreCase);
            // The refusal must leave the fixture's session running.
            Assert.True(SessionStatus.Running == this.server.Session.Status, this.server.Session.StatusMessage);
            Assert.True(this.server.StandIn.Packages.ContainsKey("com.example.droid.test"));
        }

        [Fact]
        public async Task TheRunningAppIsTheFocusedAppOfTheDevice()
        {
            // dalrilor/appId is expected to name the app the session started.
            Assert.Equal("com.example.droid", (string)await this.Get("dalrilor/appId"));
        }

        [Fact]
        public async Task ElementsAreFoundByIdXPathAndClassName()
        {
            string byId = await this.Find("id", "ok");
            string byXPath = await this.Find("xpath", "//android.widget.Button[@text='Cancel']");
            string byClass = await this.Find("class name", "android.widget.EditText");
            // The id and the XPath find different widgets, so their element ids differ.
            Assert.NotEqual(byId, byXPath);
            Assert.Equal("OK", await this.Get($"element/{byId}/text"));
            Assert.Equal("Cancel", await this.Get($"element/{byXPath}/text"));
            Assert.NotNull(byClass);

            var buttons = (JArray)await this.Post("elements", new JObject { ["using"] = "class name", ["value"] = "android.widget.Button" });
            Assert.Equal(2, buttons.Count);

            // With a 300 ms implicit wait, a failed find is expected to keep trying at least that
            // long before answering.
            await this.Post("timeouts/implicit_wait", new JObject { ["ms"] = 300 });
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Posted directly, because Post would fail the test on the expected error status.
            var missing = await this.Client.PostAsync($"wd/hub/session/{this.server.Session.Id}/element", Json(new JObject { ["using"] = "id", ["value"] = "nothere" }));
            Assert.Equal("no such element", (string)JObject.Parse(await missing.Content.ReadAsStringAsync())["value"]["error"]);
            Assert.True(watch.ElapsedMilliseconds >= 300);
        }

        [Fact]
        public async Task ElementActionsChangeAndReadTheWidgets()
        {
            string field = await this.Find("id", "name");

            // Both "text" and the per-character "value" array are sent, so the route can take
            // either form of the body.
            await this.Post($"element/{field}/value", new JObject { ["text"] = "Ann", ["value"] = new JArray("A", "n", "n") });
            Assert.Equal("Ann", await this.Get($"element/{field}/text"));
            await this.Post($"element/{field}/clear", new JObject());
            Assert.Equal(string.Empty, await this.Get($"element/{field}/text"));

            string ok = await this.Find("id", "ok");
            await this.Post($"element/{ok}/click", new JObject());
            // The fixture's session has TakesScreenshot set, so the click is expected to be logged
            // with a frame.
            Assert.True((bool)await this.Get($"element/{ok}/displayed"));

            // TakesScreenshot: the click is logged with a JPEG frame of the minicap feed.
            var entries = JArray.Parse(await this.Client.GetStringAsync($"wd/hub/dalrilor/sessionlog/{this.server.Session.Id}"));
            // Last picks the newest click, since earlier tests on the shared session also logged
            // clicks.
            var click = entries.Last(e => ((string)e["header"]).StartsWith("Click", StringComparison.OrdinalIgnoreCase));
            Assert.True((bool)click["hasScreenshot"]);
            byte[] logged = await this.Client.GetByteArrayAsync($"wd/hub/dalrilor/testlog/0/{click["testLogEntryId"]}");
            // 0xFF 0xD8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, logged.Take(2));
            var rect = (JObject)await this.Get($"element/{ok}/rect");
            Assert.Equal(120, (int)rect["y"]);
            Assert.Equal(180, (int)rect["width"]);
            Assert.Equal("OK", (string)await this.Get($"element/{ok}/property/text"));
        }

        [Fact]
        public async Task AFieldFoundAmongSeveralElementsIsCleared()
        {
            // A fresh session, so the field's id was never tracked through a single-element find.
            using (var other = new Server())
            {
                // A local helper bound to the other server, because Post always targets the
                // fixture's session.
                async Task<JToken> Post(string path, JToken body)
                {
                    var response = await other.Client.PostAsync($"wd/hub/session/{other.Session.Id}/{path}", Json(body));
                    string text = await response.Content.ReadAsStringAsync();
                    Assert.True(response.IsSuccessStatusCode, text);
                    return JObject.Parse(text)["value"];
                }

                var fields = (JArray)await Post("elements", new JObject { ["using"] = "class name", ["value"] = "android.widget.EditText" });
                // The field's id comes only from the elements answer, the case this test is about.
                string field = (string)fields[0]["ELEMENT"];
                await Post($"element/{field}/value", new JObject { ["text"] = "Ann", ["value"] = new JArray("A", "n", "n") });
                await Post($"element/{field}/clear", new JObject());
                // Read over GET without a helper, so "value" is unwrapped by hand.
                var text = JObject.Parse(await other.Client.GetStringAsync($"wd/hub/session/{other.Session.Id}/element/{field}/text"));
                Assert.Equal(string.Empty, (string)text["value"]);
            }
        }

        [Fact]
        public async Task SourceScreenshotWindowsOrientationAndLocation()
        {
            Assert.Contains("android.widget.Button", (await this.Get("source")).ToString());

            byte[] png = Convert.FromBase64String((string)await this.Get("screenshot"));
            // 0x89 0x50 0x4E 0x47 are the first bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4e, 0x47 }, png.Take(4));

            string[] handles = ((JArray)await this.Get("window_handles")).Values<string>().ToArray();
            // Three handles in this order: the native app, a web view whose name starts with
            // WEBVIEW_, and the device.
            Assert.Equal(3, handles.Length);
            Assert.Equal("native", handles[0]);
            Assert.StartsWith("WEBVIEW_", handles[1]);
            Assert.Equal("device", handles[2]);

            // Orientation is set and read twice, so the check does not depend on where the device
            // started.
            await this.Post("orientation", new JObject { ["orientation"] = "LANDSCAPE" });
            Assert.Equal("LANDSCAPE", (string)await this.Get("orientation"));
            await this.Post("orientation", new JObject { ["orientation"] = "PORTRAIT" });
            Assert.Equal("PORTRAIT", (string)await this.Get("orientation"));

            // The location is set through the settings app, installed from the embedded package.
            await this.Post("location", new JObject { ["latitude"] = 52.5, ["longitude"] = 13.4 });
            Assert.True(this.server.StandIn.Packages.ContainsKey("io.appium.settings"));
        }

        [Fact]
        public async Task WindowsSwitchBetweenNativeDeviceAndTheWebViewAndAnUnknownOneIsNoSuchWindow()
        {
            string window = $"wd/hub/session/{this.server.Session.Id}/window";
            // An unknown name answers "no such window", while the known "device" window is refused
            // for the licence instead.
            var unknown = await this.Client.PostAsync(window, Json(new JObject { ["name"] = "nowhere" }));
            Assert.Equal("no such window", (string)JObject.Parse(await unknown.Content.ReadAsStringAsync())["value"]["error"]);
            var refused = await this.Client.PostAsync(window, Json(new JObject { ["name"] = "device" }));
            Assert.Contains("licen", await refused.Content.ReadAsStringAsync(), StringComparison.OrdinalIgnoreCase);

            // The device window is served by the agent a Device session starts.
            this.server.StartSession(ApplicationType.Device);
            // Handles are read after the Device session starts; handles[1] is the web view.
            string[] handles = ((JArray)await this.Get("window_handles")).Values<string>().ToArray();

            // The route would refuse the switch for the licence, so the session is switched
            // directly.
            await this.SwitchBehindTheLicenceCheck("device");
            Assert.Equal("Wi-Fi", await this.Get($"element/{await this.Find("id", "wifi")}/text"));

            // handles[1] is the WEBVIEW_ handle from the list read above.
            await this.SwitchBehindTheLicenceCheck(handles[1]);
            Assert.Equal("Hello from the web view", await this.Get($"element/{await this.Find("css selector", "#greeting")}/text"));

            // Switching back to native restores the session's own interpreter and player, leaving
            // the shared session as the other tests expect it.
            await this.SwitchBehindTheLicenceCheck("native");
            Assert.Equal("OK", await this.Get($"element/{await this.Find("id", "ok")}/text"));
        }

        [Fact]
        public async Task TheMapIsCentredAndZoomedItsBoundsFollowAndAMalformedCentreIsAnInvalidArgument()
        {
            // The trailing slash is part of each map route.
            await this.Post("dalrilor/map/center/", new JObject { ["latitude"] = 48.8566, ["longitude"] = 2.3522 });
            // The zoom is posted as a bare JSON number rather than an object.
            await this.Post("dalrilor/map/zoom/", 10.5);
            var center = (JObject)await this.Get("dalrilor/map/center/");
            // Coordinates are compared to six decimal places.
            Assert.Equal(48.8566, (double)center["latitude"], 6);
            Assert.Equal(2.3522, (double)center["longitude"], 6);
            Assert.Equal(10.5, (double)await this.Get("dalrilor/map/zoom/"));

            var markers = (JArray)await this.Get("dalrilor/map/markers/");
            // Three markers, m0 to m2, each with a numeric position.
            Assert.Equal(new[] { "m0", "m1", "m2" }, markers.Select(m => (string)m["id"]));
            Assert.All(markers, m => Assert.NotNull((double?)m["position"]["latitude"]));

            // One zoom level up shows half the span around the same centre.
            var wide = (JObject)await this.Get("dalrilor/map/bounds/");
            await this.Post("dalrilor/map/zoom/", 11.5);
            var near = (JObject)await this.Get("dalrilor/map/bounds/");
            // The span is the longitude width of the bounds: top right minus bottom left.
            double Span(JObject bounds) => (double)bounds["topRight"]["longitude"] - (double)bounds["bottomLeft"]["longitude"];
            Assert.Equal(Span(wide) / 2, Span(near), 9);
            // The centre must lie inside the narrower bounds, and their top edge below the wider
            // one's.
            Assert.InRange(48.8566, (double)near["bottomLeft"]["latitude"], (double)near["topRight"]["latitude"]);
            Assert.True((double)wide["topRight"]["latitude"] > (double)near["topRight"]["latitude"]);

            // "north" is not a number, so the centre is expected to be refused as an invalid
            // argument whose message names the centre.
            var malformed = await this.Client.PostAsync($"wd/hub/session/{this.server.Session.Id}/dalrilor/map/center/", Json(new JObject { ["latitude"] = "north", ["longitude"] = 2 }));
            var error = JObject.Parse(await malformed.Content.ReadAsStringAsync())["value"];
            Assert.Equal("invalid argument", (string)error["error"]);
            Assert.Contains("center", (string)error["message"]);
            // The refused request leaves the centre where the first post set it.
            Assert.Equal(48.8566, (double)((JObject)await this.Get("dalrilor/map/center/"))["latitude"], 6);
        }

        [Fact]
        public async Task DeletingTheSessionStopsTheTestServer()
        {
            // Its own server, so deleting this session leaves the shared fixture running.
            using (var other = new Server())
            {
                Assert.True(SessionStatus.Running == other.Session.Status, other.Session.StatusMessage);
                Assert.True(other.StandIn.TestServers.ContainsKey("com.example.droid"));

                var response = await other.Client.DeleteAsync($"wd/hub/session/{other.Session.Id}");
                Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
                Assert.False(other.StandIn.TestServers.ContainsKey("com.example.droid"));
                // Once the session is deleted, its routes answer 404.
                Assert.Equal(HttpStatusCode.NotFound, (await other.Client.GetAsync($"wd/hub/session/{other.Session.Id}/window_handles")).StatusCode);
                // TestLogContext is resolved inside a scope and released with it.
                using (var scope = other.Services.CreateScope())
                {
                    // A session deleted after running normally is expected to have its test log
                    // marked Passed.
                    Assert.Equal(TestOutcome.Passed, scope.ServiceProvider.GetRequiredService<TestLogContext>().TestLogs.Single(t => t.SessionId == other.Session.Id).Outcome);
                }

                // SessionController's filters answer as the other controllers do.
                foreach (var gone in new[] { await other.Client.GetAsync($"wd/hub/session/{other.Session.Id}"), await other.Client.DeleteAsync($"wd/hub/session/{other.Session.Id}") })
                {
                    // Both a read and a second delete of the gone session answer 404 with "invalid
                    // session id".
                    Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
                    Assert.Equal("invalid session id", (string)JObject.Parse(await gone.Content.ReadAsStringAsync())["value"]["error"]);
                }

                // Created without StartSessionBackgroundTask, so the session never runs and its
                // routes answer "session not created".
                var starting = other.Services.GetRequiredService<ISessionFactory>().Create(other.Device, Guid.NewGuid(), ApplicationType.App);
                var notRunning = await other.Client.GetAsync($"wd/hub/session/{starting.Id}/source");
                Assert.Equal("session not created", (string)JObject.Parse(await notRunning.Content.ReadAsStringAsync())["value"]["error"]);
            }
        }

        [Fact]
        public async Task RecordingStreamsOneEventPerActionUntilTheClientLeaves()
        {
            // The token stops every wait on the stream after 30 seconds.
            using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            using (var stream = await this.Client.GetAsync($"wd/hub/session/{this.server.Session.Id}/dalrilor/record", HttpCompletionOption.ResponseHeadersRead, cancel.Token))
            using (var reader = new StreamReader(await stream.Content.ReadAsStreamAsync()))
            {
                Assert.Equal("text/event-stream", stream.Content.Headers.ContentType.MediaType);
                // The first event, sent before any action, names the app.
                Assert.Contains("com.example.droid", await NextEvent(reader));

                string field = await this.Find("id", "name");
                // Typing into the field is expected to produce two events: a tap on the field,
                // then the text.
                await this.Post($"element/{field}/value", new JObject { ["text"] = "Bo", ["value"] = new JArray("Bo") });

                JObject tap = JObject.Parse(await NextEvent(reader));
                JObject text = JObject.Parse(await NextEvent(reader));
                Assert.Contains("name", tap.ToString());
                Assert.True(text.ToString().Contains("Bo"), text.ToString());
                Assert.Contains("name", text.ToString());
            }

            // The client left; the recorder no longer calls back into the closed response.
            string ok = await this.Find("id", "ok");
            // Post asserts success, so this click must still complete with no listener left.
            await this.Post($"element/{ok}/click", new JObject());
        }

        /// <summary>
        /// Reads one server-sent event: it joins the payloads of "data: " lines until a blank line
        /// ends the event, and blank lines before any data are passed over rather than returned as
        /// an empty event. Payloads from several data lines are joined with no separator between
        /// them.
        /// </summary>
        private static async Task<string> NextEvent(StreamReader reader)
        {
            var data = new StringBuilder();

            for (string line = await reader.ReadLineAsync(); line != string.Empty || data.Length == 0; line = await reader.ReadLineAsync())
            {
                if (line.StartsWith("data: ", StringComparison.Ordinal))
                {
                    // Substring(6) drops the six characters of "data: ".
                    data.Append(line.Substring(6));
                }
            }

            return data.ToString();
        }

        /// <summary>
        /// Switches windows as SetWindowHandle does after its licence check.
        /// </summary>
        private async Task SwitchBehindTheLicenceCheck(string window)
        {
            Session session = this.server.Session;

            // "native" restores the interpreter and player the session keeps for the app, "device"
            // drives the on-device agent through a SeleniumInterpreter, and any other name is
            // taken as a web view the orchestrator switches to.
            if (window == "native")
            {
                session.Interpreter = session.NativeInterpreter;
                session.Player = session.NativePlayer;
            }
            else if (window == "device")
            {
                // The agent's endpoint comes from the device provider for this session's device.
                var endPoint = await session.DeviceProvider.GetDeviceAutomationEndPoint(session.Device, CancellationToken.None);
                session.Interpreter = new SeleniumInterpreter(endPoint, session.Device.Configuration.OperatingSystem);
                // The device window has no Player; commands go straight to the agent's endpoint.
                session.Player = null;
            }
            else
            {
                var orchestrator = await session.GetOrchestrator();
                // The web view driver is obtained from the native player's driver and the app's
                // details.
                var driver = await orchestrator.SwitchWindow(session.ApplicationDetails, session.NativePlayer.Driver, window, CancellationToken.None);
                // The new Player reuses the native player's device provider factory.
                session.Player = new Player(session.Device, driver, session.NativePlayer.DeviceProviderFactory);
                // The web view interpreter takes the strategy and widget class factories from the
                // host's container.
                session.Interpreter = new WebDriverInterpreter(session.Player, this.server.Services.GetRequiredService<StrategyFactory>(), this.server.Services.GetRequiredService<WidgetClassFactory>());
            }

            // The window name is set only after the interpreter and player are in place.
            session.WindowName = window;
        }

        private static StringContent Json(JToken body)
        {
            // Every body is sent as UTF-8 JSON.
            return new StringContent(body.ToString(), Encoding.UTF8, "application/json");
        }

        private async Task<string> Find(string strategy, string value)
        {
            var element = await this.Post("element", new JObject { ["using"] = strategy, ["value"] = value });
            // The element id is read from the "ELEMENT" member of the answer.
            return (string)element["ELEMENT"];
        }

        private async Task<JToken> Get(string path)
        {
            var response = await this.Client.GetAsync($"wd/hub/session/{this.server.Session.Id}/{path}");
            string body = await response.Content.ReadAsStringAsync();
            // Any non-success status fails the test with the response body as its message.
            Assert.True(response.IsSuccessStatusCode, body);
            return JObject.Parse(body)["value"];
        }

        private async Task<JToken> Post(string path, JToken request)
        {
            var response = await this.Client.PostAsync($"wd/hub/session/{this.server.Session.Id}/{path}", Json(request));
            string body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, body);
            // Returns only the "value" member, as Get does.
            return JObject.Parse(body)["value"];
        }

        /// <summary>
        /// The adb stand-in, the server and one running native-app session.
        /// </summary>
        public sealed class Server : IDisposable
        {
            private readonly AdbHost adb = new AdbHost(0, new StandInDevice("standin-session"));

            private readonly IWebHost host;

            public Server()
                : this(ApplicationType.App)
            {
            }

            internal Server(ApplicationType type)
            {
                // A fresh temporary directory holds appsettings.json and serves as LocalAppData,
                // so each Server starts from empty storage.
                string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(dir);
                // Binding port 0 lets the system pick a free port; the listener is stopped at once
                // so Kestrel can bind that port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // Settings point the WebDriver URL at that port, LocalAppData at the temp
                // directory, command templates at Commands.json, and the adb path at a file in the
                // temp directory that nothing writes.
                File.WriteAllText(Path.Combine(dir, "appsettings.json"), $"{{ \"WebDriverUrl\": \"http://127.0.0.1:{port}/\", \"LocalAppData\": \"{dir}\", \"CommandTemplatesPath\": \"Commands.json\", \"AndroidAdbPath\": \"{dir}/no-adb\" }}");
                var settings = new ConfigSettings(Path.Combine(dir, "appsettings.json"));

                // The settings instance is registered before Startup runs, and the filter's
                // registrations are applied around Startup's own.
                this.host = new WebHostBuilder()
                    .UseKestrel()
                    .ConfigureServices(services => services.AddSingleton(settings))
                    .UseStartup<Startup>()
                    .ConfigureServices(services => services.AddSingleton<IStartupConfigureServicesFilter>(new AdbPortFilter(this.adb.Port, settings)))
                    .UseUrls($"http://127.0.0.1:{port}/")
                    .Build();
                // The host is started here so the client and the service lookups below reach a
                // running server.
                this.host.Start();
                // The 60-second timeout leaves room for slow session routes.
                this.Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(60) };

                var store = this.host.Services.GetRequiredService<IApplicationStore>();
                // The test APK is stored before any session looks up "com.example.droid".
                store.AddAsync(new MemoryStream(Apps.TestPackages.Apk()), "Droid.apk").GetAwaiter().GetResult();

                var providers = this.host.Services.GetRequiredService<IDeviceProviderFactory>();
                // Single expects exactly one LocalDeviceProvider, the one the filter registers.
                IDeviceProvider android = providers.Providers.Single(p => p is LocalDeviceProvider);

                // Polls up to 100 times, sleeping 100 ms after each miss, so it waits about ten
                // seconds for a Ready device; Device stays null if none appears.
                for (int i = 0; i < 100 && this.Device == null; i++)
                {
                    android.RefreshDevices();
                    this.Device = android.Devices.FirstOrDefault(d => d.State == DeviceState.Ready);
                    Thread.Sleep(this.Device == null ? 100 : 0);
                }

                // The fixture's own session uses the constructor's type: App by default, WebApp
                // for the web session tests.
                this.Session = this.StartSession(type);
            }

            public HttpClient Client { get; }

            public IDevice Device { get; }

            public Session Session { get; }

            public StandInDevice StandIn => this.adb.Device;

            public IServiceProvider Services => this.host.Services;

            /// <summary>
            /// Creates and starts a session as CreateSession does after its licence check.
            /// </summary>
            public Session StartSession(ApplicationType type)
            {
                // Follows CreateSession after its licence check: the creation is logged and tied
                // to the new GUID, then the session is created, given capabilities and a device,
                // and started.
                var sessions = this.host.Services.GetRequiredService<ISessionFactory>();
                var store = this.host.Services.GetRequiredService<IApplicationStore>();
                // Only App sessions name an app; WebApp and Device sessions have none, so no app
                // is looked up for them.
                string appId = type == ApplicationType.App ? "com.example.droid" : null;
                var sessionId = Guid.NewGuid();

                // The test logger is resolved and used inside a scope that ends before the session
                // is created.
                using (var scope = this.host.Services.CreateScope())
                {
                    var logger = scope.ServiceProvider.GetRequiredService<ITestLogger>();
                    var app = appId == null ? null : store.GetAppAsync(this.Device.Configuration.OperatingSystem, appId, null).GetAwaiter().GetResult();
                    // The creation log entry is tied to the GUID before the session is created
                    // under that same GUID.
                    logger.AddSessionGuid(logger.SessionCreating(app, this.Device), sessionId);
                }

                var session = sessions.Create(this.Device, sessionId, type);
                // TakesScreenshot is set so actions are logged with frames, as the click test
                // expects.
                session.Capabilities = new Capabilities { DeviceId = this.Device.UniqueId, ProviderId = this.Device.ProviderId, AppId = appId, ApplicationType = type, TakesScreenshot = true };
                session.Device = this.Device;
                // Waits for the background start to finish, so callers can check Status at once.
                sessions.StartSessionBackgroundTask(session).GetAwaiter().GetResult();
                return session;
            }

            public void Dispose()
            {
                this.Client.Dispose();
                this.host.Dispose();
                this.adb.Dispose();
            }
        }

#pragma warning disable CS0618 // The filter is how a test replaces a service that Startup registers.
        private sealed class AdbPortFilter : IStartupConfigureServicesFilter
        {
            private readonly int port;
            private readonly ConfigSettings settings;

            public AdbPortFilter(int port, ConfigSettings settings)
            {
                this.port = port;
                this.settings = settings;
            }

            /// <summary>
            /// The returned delegate runs the rest of the chain, Startup's registrations included,
            /// before adding its own.
            /// </summary>
            public Action<IServiceCollection> ConfigureServices(Action<IServiceCollection> next)
            {
                return services =>
                {
                    next(services);
                    var adb = new AndroidDebugBridgeClient(new DnsEndPoint("127.0.0.1", this.port), this.settings) { ClientOnly = true };
                    // Registered after Startup's, so this factory is the one resolved when a
                    // single IDeviceProviderFactory is asked for.
                    services.AddSingleton<IDeviceProviderFactory>(new DeviceProviderFactory(new IDeviceProvider[] { new LocalDeviceProvider(adb, this.settings) }, this.settings));
                };
            }
        }
#pragma warning restore CS0618
    }
}
