using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Dalrilor.WebDriver.Backend.Dal;
using Dalrilor.WebDriver.Controllers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalrilor.WebDriver.Tests.TestLog
{
    [Collection("TestLogContext.DatabasePath")]
    public class TestLogPagesTests
    {
        [Fact]
        public async Task AnImportedLogIsListedAndShownOnTheDashboardPages()
        {
            using (var db = new TestLogDatabaseFixture())
            {
                var builder = WebApplication.CreateBuilder();
                builder.WebHost.UseUrls("http://127.0.0.1:0");
                builder.Services.AddTestLogDatabase(db.Settings);
                builder.Services.AddControllersWithViews().AddApplicationPart(typeof(DashboardController).Assembly).AddNewtonsoftJson();
                await using (var app = builder.Build())
                {
                    app.Services.MigrateTestLogDatabase();
                    app.MapControllers();
                    app.MapControllerRoute("default", "{controller=Dashboard}/{action=Index}/{id?}");
                    await app.StartAsync();
                    var http = new HttpClient { BaseAddress = new Uri(app.Urls.First()) };

                    var form = new MultipartFormDataContent();
                    form.Add(new StringContent(TestLogDatabaseFixture.Xml()), "files", "TestLog.xml");
                    Assert.Equal(HttpStatusCode.OK, (await http.PostAsync("wd/hub/dalrilor/testlog/", form)).StatusCode);

                    Assert.Contains("\"Login\"", await http.GetStringAsync("wd/hub/dalrilor/testlog"));
                    Assert.Contains("Android 10", await http.GetStringAsync("Dashboard/Index"));
                    Assert.Contains("/Dashboard/TestLog/1", await http.GetStringAsync("Dashboard/TestLog"));
                    Assert.Contains("Google Pixel 4", await http.GetStringAsync("Dashboard/Details?dimension=manufacturer&value=Google"));
                    string page = await http.GetStringAsync("Dashboard/TestLog/1");
                    Assert.Contains("Tap Login", page);
                    Assert.Contains("/wd/hub/dalrilor/testlog/1/1\"", page);
                    Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("Dashboard/TestLog/2")).StatusCode);

                    // An imported log has the empty session ID; both session links lead to the log.
                    Assert.EndsWith("/wd/hub/dalrilor/testlog/1", (await http.GetAsync("wd/hub/dalrilor/sessionlog/" + Guid.Empty)).RequestMessage.RequestUri.ToString());
                    Assert.EndsWith("/Dashboard/TestLog/1", (await http.GetAsync("Dashboard/SessionLog?sessionId=" + Guid.Empty)).RequestMessage.RequestUri.ToString());
                    await app.StopAsync();
                }
            }
        }
    }
}
