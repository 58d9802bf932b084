/*
 * Drives a real in-process server over HTTP. A log is uploaded as a multipart file, read back
 * through the JSON routes and the dashboard pages, and followed through both session links. It is
 * then exported and deleted. WebDriverHost starts on a new data folder, so the uploaded log is the
 * first row and gets ID 1, which the paths below depend on.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dalrilor.WebDriver.Tests.WebDriver;
using Xunit;

namespace Dalrilor.WebDriver.Tests.TestLog
{
    /// <summary>
    /// The test-log routes and dashboard pages through the server as Startup wires them.
    /// </summary>
    [Collection(WebDriverHost.Collection)]
    public class TestLogPagesTests
    {
        [Fact]
        public async Task AnImportedLogIsListedAndShownOnTheDashboardPages()
        {
            using (var host = new WebDriverHost())
            {
                var http = host.Client;
                var form = new MultipartFormDataContent();
                // The part goes under the form name files, with a file name, as an uploaded file.
                form.Add(new StringContent(TestLogDatabaseFixture.Xml()), "files", "TestLog.xml");
                Assert.Equal(HttpStatusCode.OK, (await http.PostAsync("wd/hub/dalrilor/testlog/", form)).StatusCode);

                Assert.Contains("\"Login\"", await http.GetStringAsync("wd/hub/dalrilor/testlog"));
                Assert.Contains("Android 10", await http.GetStringAsync("Dashboard/Index"));
                Assert.Contains("/Dashboard/TestLog/1", await http.GetStringAsync("Dashboard/TestLog"));
                Assert.Contains("Google Pixel 4", await http.GetStringAsync("Dashboard/Details?dimension=manufacturer&value=Google"));
                string page = await http.GetStringAsync("Dashboard/TestLog/1");
                Assert.Contains("Tap Login", page);
                Assert.Contains("/wd/hub/dalrilor/testlog/1/1\"", page);
                // Only one log exists, so ID 2 has no page.
                Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("Dashboard/TestLog/2")).StatusCode);

                // An imported log has the empty session ID; both session links lead to the log.
                Assert.EndsWith("/wd/hub/dalrilor/testlog/1", (await http.GetAsync("wd/hub/dalrilor/sessionlog/" + Guid.Empty)).RequestMessage.RequestUri.ToString());
                Assert.EndsWith("/Dashboard/TestLog/1", (await http.GetAsync("Dashboard/SessionLog?sessionId=" + Guid.Empty)).RequestMessage.RequestUri.ToString());

                // The export file name is built from the log ID.
                Assert.Equal("testLog-1.zip", (await http.GetAsync("wd/hub/dalrilor/testlog/1/export")).Content.Headers.ContentDisposition.FileName);
                Assert.Equal(HttpStatusCode.OK, (await http.DeleteAsync("wd/hub/dalrilor/testlog/1")).StatusCode);
                // After the delete, the list route returns an empty JSON array.
                Assert.Equal("[]", await http.GetStringAsync("wd/hub/dalrilor/testlog"));
            }
        }
    }
}
