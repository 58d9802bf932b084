using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalrilor.WebDriver.Tests.WebDriver
{
    /// <summary>
    /// Starts the server in-process as <see cref="Program"/> does and calls its routes.
    /// </summary>
    public class WebDriverRunnerTests
    {
        [Fact]
        public void Start_ServesTheWebDriverRoutes_AndAnswersUnknownCommands()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(Path.Combine(dir, "appsettings.json"), $"{{ \"WebDriverUrl\": \"http://127.0.0.1:{port}/\", \"LocalAppData\": \"{dir}\", \"CommandTemplatesPath\": \"Commands.json\" }}");

            using (var runner = new WebDriverRunner(new ConfigSettings(Path.Combine(dir, "appsettings.json"))))
            using (var client = new HttpClient { BaseAddress = new Uri(runner.Url) })
            {
                runner.Start();

                var unknown = client.GetAsync("wd/hub/no/such/command").Result;
                Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
                Assert.Equal("unknown command", (string)JObject.Parse(unknown.Content.ReadAsStringAsync().Result)["value"]["error"]);

                var help = JArray.Parse(client.GetStringAsync("wd/hub/help").Result);
                Assert.Contains("GET wd/hub/dalrilor/widgetClass", help.Values<string>());

                // A second server on the same address reports the running one.
                using (var second = new WebDriverRunner(new ConfigSettings(Path.Combine(dir, "appsettings.json"))))
                {
                    Assert.Throws<IOException>(() => second.Start());
                }
            }
        }
    }
}
