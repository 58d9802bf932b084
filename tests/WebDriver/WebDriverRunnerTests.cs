/*
 * Starts a WebDriverHost and checks the status, unknown-command and help routes, then checks that
 * a second runner on the same settings cannot start.
 */
using System;
using System.IO;
using System.Net;
using Dalrilor.Common.Licensing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalrilor.WebDriver.Tests.WebDriver
{
    /// <summary>
    /// Starts the server in-process as <see cref="Program"/> does and calls its routes.
    /// </summary>
    [Collection(WebDriverHost.Collection)]
    public class WebDriverRunnerTests
    {
        [Fact]
        public void Start_ServesTheWebDriverRoutes_AndAnswersUnknownCommands()
        {
            using (var host = new WebDriverHost())
            {
                var client = host.Client;
                var status = JObject.Parse(client.GetStringAsync("wd/hub/status").Result)["value"];
                // The build version has four numeric parts.
                Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", (string)status["build"]["version"]);
                Assert.Equal(System.Runtime.InteropServices.RuntimeInformation.OSDescription, (string)status["os"]["name"]);
                // With no license in the new data folder, the expiry is null and no license errors
                // are listed.
                Assert.Equal(JTokenType.Null, status["licenseExpires"].Type);
                Assert.Empty(status["licenseErrors"]);
                Assert.Equal(ComputerId.CalculateComputerId(), (string)status["machineId"]);

                // An unknown route answers 404 with a WebDriver error body.
                var unknown = client.GetAsync("wd/hub/no/such/command").Result;
                Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
                Assert.Equal("unknown command", (string)JObject.Parse(unknown.Content.ReadAsStringAsync().Result)["value"]["error"]);

                // The help route lists routes as text of the form method plus path.
                var help = JArray.Parse(client.GetStringAsync("wd/hub/help").Result);
                Assert.Contains("GET wd/hub/dalrilor/widgetClass", help.Values<string>());

                // A second server on the same address reports the running one.
                using (var second = new WebDriverRunner(new ConfigSettings(host.ConfigPath)))
                {
                    // Both runners read the same WebDriverUrl, so the second Start fails with an
                    // IOException.
                    Assert.Throws<IOException>(() => second.Start());
                }
            }
        }
    }
}
