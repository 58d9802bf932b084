/*
 * Exercises the test-log import, the TestLogController routes and the dashboard figures against a
 * real SQLite database. xUnit makes a new class instance for each test, so each test gets its own
 * TestLogDatabaseFixture and disposes it afterwards. Imports go through the fixture. Each check
 * opens a fresh repository, so it reads what was saved rather than what one context still tracks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Dalrilor.Primitives;
using Dalrilor.WebDriver.Backend;
using Dalrilor.WebDriver.Backend.Dal;
using Dalrilor.WebDriver.Backend.Etl;
using Dalrilor.WebDriver.Backend.Models;
using Dalrilor.WebDriver.Controllers;
using Dalrilor.WebDriver.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalrilor.WebDriver.Tests.TestLog
{
    /// <summary>
    /// The collection name matches WebDriverHost.Collection, so these tests do not run in parallel
    /// with the tests that start the server and set the static database path.
    /// </summary>
    [Collection("TestLogContext.DatabasePath")]
    public class TestLogTests : IDisposable
    {
        private readonly TestLogDatabaseFixture db = new TestLogDatabaseFixture();

        public void Dispose() => this.db.Dispose();

        [Fact]
        public void ImportStoresTheLogWithItsEntriesAndReusesDeviceAndApplication()
        {
            // The default log: test Login on device SN1, with two entries, only the first of which
            // has a screenshot.
            this.db.Import(TestLogDatabaseFixture.Xml());

            // The importer's own context, made without options, reaches the same file.
            TestLogImporter.Import(TestLogDatabaseFixture.Xml("Search"));

            using (var repo = this.db.NewRepo())
            {
                // Related rows are loaded explicitly with Include, because the assertions below
                // read them after the query.
                var logs = repo.Context.TestLogs.Include(t => t.Device).Include(t => t.Application).Include(t => t.OperatingSystem)
                    .Include(t => t.TestLogEntries).ThenInclude(e => e.TestLogEntryProperties).OrderBy(t => t.TestLogId).ToList();

                Assert.Equal(new[] { "Login", "Search" }, logs.Select(l => l.Name));
                // Both imports name the same device and application, so each is stored once and
                // the second log points at the existing rows.
                Assert.Single(repo.Context.Devices);
                Assert.Single(repo.Context.Applications);
                var log = logs[0];
                Assert.Equal(TestOutcome.Passed, log.Outcome);
                // The start time is compared in UTC, whatever DateTimeKind the database hands
                // back.
                Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), log.Started.ToUniversalTime());
                Assert.Equal((CpuType.Arm64, 1080, 1920), (log.Device.CpuType, log.Device.ScreenWidth, log.Device.ScreenHeight));
                Assert.Equal(4096, log.Application.FileSize);
                Assert.Equal("Android 10", log.OperatingSystem.ToString());

                var entries = log.TestLogEntries.OrderBy(e => e.Timestamp).ToList();
                Assert.Equal(TimeSpan.FromSeconds(1.5), entries[0].Duration);
                Assert.Equal(Convert.FromBase64String(TestLogDatabaseFixture.Png), entries[0].Screenshot);
                // Only the first entry's XML carried a Screenshot element.
                Assert.Equal((true, false), (entries[0].HasScreenshot, entries[1].HasScreenshot));
                // The property was written as lowercase y and is found under Y.
                Assert.Equal("20", entries[0].GetProperty("Y"));
            }
        }

        [Fact]
        public void AMalformedImportRaisesTheParserErrorAndStoresNothing()
        {
            // An unterminated start tag fails in the XML parser, and its XmlException reaches the
            // caller.
            Assert.Throws<XmlException>(() => this.db.Import("<TestLog TestName=\"Login\""));

            // An entry without Properties fails the whole log, entries read before it included.
            string entries = TestLogDatabaseFixture.Entry("a", "2024-05-01T10:01:00.0000000Z", false)
                + TestLogDatabaseFixture.Entry("b", "2024-05-01T10:02:00.0000000Z", false, properties: false);
            Assert.Throws<NullReferenceException>(() => this.db.Import(TestLogDatabaseFixture.Xml(entries: entries)));

            using (var repo = this.db.NewRepo())
            {
                // Neither failed import left a log or an entry behind.
                Assert.Empty(repo.Context.TestLogs);
                Assert.Empty(repo.Context.TestLogEntries);
            }
        }

        [Fact]
        public void TheRoutesListEntriesServeAScreenshotRedirectASessionAndDelete()
        {
            int id = this.db.Import(TestLogDatabaseFixture.Xml());
            Guid session = Guid.NewGuid();

            using (var repo = this.db.NewRepo())
            {
                // A session ID is set by hand so that the session redirect below can find the log.
                repo.Context.TestLogs.Single().SessionId = session;
                repo.Context.SaveChanges();

                var controller = new TestLogController(repo);
                // The entry list comes back without screenshot bytes; those are served only
                // through GetScreenshot.
                var entries = ((OkObjectResult)controller.Get(id)).Value as System.Collections.Generic.IEnumerable<TestLogEntry>;
                Assert.Equal(2, entries.Count());
                Assert.All(entries, e => Assert.Null(e.Screenshot));

                var withScreenshot = entries.Single(e => e.Header == "Tap Login").TestLogEntryId;
                var withoutScreenshot = entries.Single(e => e.Header == "Read title").TestLogEntryId;
                Assert.Equal(Convert.FromBase64String(TestLogDatabaseFixture.Png), ((FileContentResult)controller.GetScreenshot(id, withScreenshot)).FileContents);
                // An entry without a screenshot answers NotFound rather than an empty file.
                Assert.IsType<NotFoundResult>(controller.GetScreenshot(id, withoutScreenshot));

                // A string that parses as the log's session GUID redirects to the log's ID. An
                // unknown GUID, or text that is not a GUID, gives NotFound.
                var redirect = (RedirectToActionResult)controller.Get(session.ToString());
                Assert.Equal(id, redirect.RouteValues["id"]);
                Assert.IsType<NotFoundResult>(controller.Get(Guid.NewGuid().ToString()));
                Assert.IsType<NotFoundResult>(controller.Get("not-a-guid"));

                Assert.IsType<OkResult>(controller.Delete(id));
                // Deleting an ID that no longer exists gives NotFound.
                Assert.IsType<NotFoundResult>(controller.Delete(id));
            }

            using (var repo = this.db.NewRepo())
            {
                Assert.Empty(repo.Context.TestLogEntries);
                Assert.Empty(repo.Context.TestLogEntryProperties);
                // The log's entries and their properties are gone, but the device row stays.
                Assert.Single(repo.Context.Devices);
            }
        }

        [Fact]
        public void ExportZipsTestLogJsonAndTheScreenshots()
        {
            int id = this.db.Import(TestLogDatabaseFixture.Xml());

            using (var repo = this.db.NewRepo())
            {
                var result = (FileStreamResult)new TestLogController(repo).Export(id);
                Assert.Equal($"testLog-{id}.zip", result.FileDownloadName);

                using (var zip = new ZipArchive(result.FileStream, ZipArchiveMode.Read))
                {
                    var entryId = repo.Context.TestLogEntries.Single(e => e.HasScreenshot).TestLogEntryId;
                    // Only the entry with a screenshot gets a PNG file, named after its entry ID,
                    // next to testLog.json.
                    Assert.Equal(new[] { "screenshot_" + entryId + ".png", "testLog.json" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));

                    JObject json;
                    using (var reader = new StreamReader(zip.GetEntry("testLog.json").Open()))
                    {
                        json = JObject.Parse(reader.ReadToEnd());
                    }

                    Assert.Equal("Login", (string)json["Name"]);
                    Assert.Equal("SN1", (string)json["Device"]["SerialNumber"]);
                    Assert.Equal(2, ((JArray)json["entries"]).Count);
                    // Screenshots are written as separate files, so the JSON entries carry none.
                    Assert.Null(json["entries"][0]["Screenshot"]);

                    var png = new MemoryStream();
                    zip.GetEntry("screenshot_" + entryId + ".png").Open().CopyTo(png);
                    Assert.Equal(Convert.FromBase64String(TestLogDatabaseFixture.Png), png.ToArray());
                }

                // An ID with no log gives NotFound.
                Assert.IsType<NotFoundResult>(new TestLogController(repo).Export(id + 1));
            }
        }

        [Fact]
        public void TheDashboardCountsATestAndADeviceAsPassedOnlyIfAllTheirRunsPassed()
        {
            // Three runs: Login on SN1 and on SN2, and Search on SN1.
            this.db.Import(TestLogDatabaseFixture.Xml("Login", "SN1", "Pixel 4"));
            this.db.Import(TestLogDatabaseFixture.Xml("Login", "SN2", "Galaxy S10"));
            this.db.Import(TestLogDatabaseFixture.Xml("Search", "SN1", "Pixel 4"));

            using (var repo = this.db.NewRepo())
            {
                foreach (var log in repo.Context.TestLogs.Include(t => t.Device))
                {
                    // Only the Login run on SN2 is marked as failed.
                    log.Passed = !(log.Name == "Login" && log.Device.SerialNumber == "SN2");
                }

                repo.Context.SaveChanges();
            }

            using (var repo = this.db.NewRepo())
            {
                var data = (DashboardData)new DashboardController(repo).Index().Model;

                // Login failed on SN2, so it counts as failed, while Search only passed. In the
                // same way SN1 only passed and SN2 failed, giving one passed and one failed
                // device.
                Assert.Equal((1, 1), (data.ResultsByTest.Passed, data.ResultsByTest.Failed));
                Assert.Equal((1, 1), (data.ResultsByDeviceAggregated.Passed, data.ResultsByDeviceAggregated.Failed));
                // Two devices and one Android 10 system; every log uses the same 4096-byte
                // application, so that is the average.
                Assert.Equal((2, 1, 4096), (data.KeyStatistics.Devices, data.KeyStatistics.OperatingSystems, data.KeyStatistics.AverageFileSize));
                // Each log runs from 10:00 to its last entry at 10:02:30.
                Assert.Equal(7, data.KeyStatistics.DeviceTime);
                var android = data.ResultsByOperatingSystem.Single();
                // Unlike the aggregated figures, the operating-system row counts runs: two passed
                // and one failed.
                Assert.Equal(("Android 10", 2, 1), (android.Title, android.Passed, android.Failed));

                var details = (System.Collections.Generic.IEnumerable<Backend.Models.TestLog>)new DashboardController(repo).Details("manufacturer", "Google").Model;
                // All three logs ran on Google devices.
                Assert.Equal(3, details.Count());
            }
        }
    }
}
