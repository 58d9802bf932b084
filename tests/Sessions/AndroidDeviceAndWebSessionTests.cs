using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Dalrilor.WebDriver.State;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Sessions
{
    /// <summary>
    /// A web session (the browser of the adb stand-in) and a Device session (its on-device agent) in
    /// the server as Startup wires it; the sessions are created as CreateSession does after its
    /// licence check, and every other route goes over HTTP.
    /// </summary>
    public sealed class AndroidDeviceAndWebSessionTests : IClassFixture<AndroidDeviceAndWebSessionTests.Servers>
    {
        private const string Start = "http://pages.example/";

        private readonly Servers servers;

        public AndroidDeviceAndWebSessionTests(Servers servers)
        {
            this.servers = servers;
        }

        [Fact]
        public async Task ADeviceSessionFindsAndClicksAWidgetThroughTheAgentAndReturnsItsSource()
        {
            Session device = this.servers.DeviceSession;
            // The status message becomes the failure text, so a session that did not reach Running
            // explains itself.
            Assert.True(SessionStatus.Running == device.Status, $"{device.Status}: {device.StatusMessage}");

            string wifi = await this.Find(device, "id", "wifi");
            string chrome = await this.Find(device, "xpath", "//android.widget.TextView[@content-desc='Chrome']");
            Assert.Equal("Wi-Fi", (string)await this.Call(device, HttpMethod.Get, $"element/{wifi}/text"));
            Assert.Equal("Chrome", (string)await this.Call(device, HttpMethod.Get, $"element/{chrome}/text"));

            await this.Call(device, HttpMethod.Post, $"element/{wifi}/click", new JObject());
            // The agent counts clicks by widget text, and exactly one click on Wi-Fi is expected.
            Assert.Equal(1, this.servers.Server.StandIn.Agent.Clicks["Wi-Fi"]);

            string source = (await this.Call(device, HttpMethod.Get, "source")).ToString();
            Assert.Contains("android.widget.Switch", source);
            Assert.Contains("Wi-Fi", source);
        }

        [Fact]
        public async Task AWebSessionNavigatesFindsReadsClicksRunsScriptsGoesBackAndRefreshes()
        {
            Session web = this.servers.Server.Session;
            Assert.True(SessionStatus.Running == web.Status, $"{web.Status}: {web.StatusMessage}");

            await this.Call(web, HttpMethod.Post, "url", new JObject { ["url"] = Start });
            Assert.Equal(Start, (string)await this.Call(web, HttpMethod.Get, "url"));

            string heading = await this.Find(web, "css selector", "body > h1#title");
            string link = await this.Find(web, "xpath", "//a[@id='next']");
            Assert.Equal("Hello", (string)await this.Call(web, HttpMethod.Get, $"element/{heading}/text"));
            Assert.Equal("Next page", (string)await this.Call(web, HttpMethod.Get, $"element/{link}/text"));
            // "link text" matches an anchor's visible text, apostrophe included.
            string stay = await this.Find(web, "link text", "Don't leave");
            Assert.Equal("Don't leave", (string)await this.Call(web, HttpMethod.Get, $"element/{stay}/text"));
            Assert.Equal("Hello", (string)await this.Call(web, HttpMethod.Get, $"element/{heading}/property/textContent"));
            string query = await this.Find(web, "id", "q");
            // The value is sent as an array of strings, with "ab" as a single chunk.
            await this.Call(web, HttpMethod.Post, $"element/{query}/value", new JObject { ["value"] = new JArray("ab") });
            Assert.Equal("ab", (string)await this.Call(web, HttpMethod.Get, $"element/{query}/property/value"));
            // The start page's <title> is "Start", which the script returns.
            Assert.Equal("Start", (string)await this.Call(web, HttpMethod.Post, "execute", new JObject { ["script"] = "return document.title;", ["args"] = new JArray() }));

            // The link's href is relative, so following it lands on Start + "second.html".
            await this.Call(web, HttpMethod.Post, $"element/{link}/click", new JObject());
            Assert.Equal(Start + "second.html", (string)await this.Call(web, HttpMethod.Get, "url"));
            Assert.Equal("Second page", (string)await this.Call(web, HttpMethod.Get, $"element/{await this.Find(web, "id", "done")}/text"));

            await this.Call(web, HttpMethod.Post, "back", new JObject());
            Assert.Equal(Start, (string)await this.Call(web, HttpMethod.Get, "url"));
            // After the refresh the heading is found anew instead of reusing the element id from
            // before the navigation.
            await this.Call(web, HttpMethod.Post, "refresh", new JObject());
            Assert.Equal("Hello", (string)await this.Call(web, HttpMethod.Get, $"element/{await this.Find(web, "css selector", "h1")}/text"));
        }

        private async Task<string> Find(Session session, string strategy, string value)
        {
            // The element id is read from the "ELEMENT" member of the answer.
            return (string)(await this.Call(session, HttpMethod.Post, "element", new JObject { ["using"] = strategy, ["value"] = value }))["ELEMENT"];
        }

        private async Task<JToken> Call(Session session, HttpMethod method, string path, JObject request = null)
        {
            // The path is relative and resolves against the client's base address, which ends in
            // "/".
            using (var message = new HttpRequestMessage(method, $"wd/hub/session/{session.Id}/{path}"))
            {
                message.Content = request == null ? null : new StringContent(request.ToString(), Encoding.UTF8, "application/json");
                var response = await this.servers.Server.Client.SendAsync(message);
                string body = await response.Content.ReadAsStringAsync();
                // Any non-success status fails the test with the response body as its message.
                Assert.True(response.IsSuccessStatusCode, body);
                // Only the "value" member of the JSON answer is returned to the caller.
                return JObject.Parse(body)["value"];
            }
        }

        /// <summary>
        /// The server on the adb stand-in with a Device session.
        /// </summary>
        public sealed class Servers : IDisposable
        {
            public Servers()
            {
                this.Server.StandIn.Pages[Start] = "<html><head><title>Start</title></head><body><h1 id=\"title\">Hello</h1><p class=\"intro\">Intro</p><a id=\"next\" href=\"second.html\">Next page</a><a id=\"stay\" href=\"#\">Don't leave</a><input id=\"q\"></body></html>";
                this.Server.StandIn.Pages[Start + "second.html"] = "<html><head><title>Second</title></head><body><p id=\"done\">Second page</p></body></html>";
                // The Device session runs beside the WebApp session on the same device.
                this.DeviceSession = this.Server.StartSession(ApplicationType.Device);
            }

            /// <summary>
            /// The field initializer builds and starts the WebApp server before the constructor
            /// body runs, so StandIn is already usable there.
            /// </summary>
            public AndroidSessionTests.Server Server { get; } = new AndroidSessionTests.Server(ApplicationType.WebApp);

            public Session DeviceSession { get; }

            public void Dispose()
            {
                this.Server.Dispose();
            }
        }
    }
}
