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
    /// A Device session (the on-device agent of the adb stand-in) in the server as Startup wires
    /// it; the session is created as CreateSession does after its licence check, and every other
    /// route goes over HTTP.
    /// </summary>
    public sealed class AndroidDeviceAndWebSessionTests : IClassFixture<AndroidDeviceAndWebSessionTests.Servers>
    {
        private readonly Servers servers;

        public AndroidDeviceAndWebSessionTests(Servers servers)
        {
            this.servers = servers;
        }

        [Fact]
        public async Task ADeviceSessionFindsAndClicksAWidgetThroughTheAgentAndReturnsItsSource()
        {
            Session device = this.servers.Server.Session;
            Assert.True(SessionStatus.Running == device.Status, $"{device.Status}: {device.StatusMessage}");

            string wifi = await this.Find(device, "id", "wifi");
            string chrome = await this.Find(device, "xpath", "//android.widget.TextView[@content-desc='Chrome']");
            Assert.Equal("Wi-Fi", (string)await this.Call(device, HttpMethod.Get, $"element/{wifi}/text"));
            Assert.Equal("Chrome", (string)await this.Call(device, HttpMethod.Get, $"element/{chrome}/text"));

            await this.Call(device, HttpMethod.Post, $"element/{wifi}/click", new JObject());
            Assert.Equal(1, this.servers.Server.StandIn.Agent.Clicks["Wi-Fi"]);

            string source = (await this.Call(device, HttpMethod.Get, "source")).ToString();
            Assert.Contains("android.widget.Switch", source);
            Assert.Contains("Wi-Fi", source);
        }

        private async Task<string> Find(Session session, string strategy, string value)
        {
            return (string)(await this.Call(session, HttpMethod.Post, "element", new JObject { ["using"] = strategy, ["value"] = value }))["ELEMENT"];
        }

        private async Task<JToken> Call(Session session, HttpMethod method, string path, JObject request = null)
        {
            using (var message = new HttpRequestMessage(method, $"wd/hub/session/{session.Id}/{path}"))
            {
                message.Content = request == null ? null : new StringContent(request.ToString(), Encoding.UTF8, "application/json");
                var response = await this.servers.Server.Client.SendAsync(message);
                string body = await response.Content.ReadAsStringAsync();
                Assert.True(response.IsSuccessStatusCode, body);
                return JObject.Parse(body)["value"];
            }
        }

        /// <summary>
        /// The server on the adb stand-in with a Device session.
        /// </summary>
        public sealed class Servers : IDisposable
        {
            public AndroidSessionTests.Server Server { get; } = new AndroidSessionTests.Server(ApplicationType.Device);

            public void Dispose()
            {
                this.Server.Dispose();
            }
        }
    }
}
