namespace Dalrilor.WebDriver.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using Newtonsoft.Json;
    using Dalrilor.Common;
    using Dalrilor.Common.IO;
    using Dalrilor.Common.Zip;
    using Dalrilor.WebDriver.Backend.Dal;
    using Dalrilor.WebDriver.Backend.Models;

    using OperatingSystem = Dalrilor.WebDriver.Backend.Models.OperatingSystem;

    /// <summary>
    /// Exposes the test log over a REST API.
    /// </summary>
    public class TestLogController : Controller
    {
        private ITestLogRepo testLogRepo;

        public TestLogController(ITestLogRepo testLogRepo)
        {
            this.testLogRepo = testLogRepo;
        }

        /// <summary>
        /// Gets a list of all test log entries.
        /// </summary>
        [Route("wd/hub/dalrilor/testlog")]
        [HttpGet]
        public IQueryable<TestLog> Get()
        {
            // The query is returned unexecuted, so it runs when the response is serialized, and
            // entries are not included.
            return this.testLogRepo.Context.TestLogs;
        }

        /// <summary>
        /// Gets the test log associated with a particular session ID.
        /// </summary>
        /// <param name="sessionId">
        /// The ID of the session.
        /// </param>
        /// <returns>
        /// A redirect to the test log of the session.
        /// </returns>
        [Route("wd/hub/dalrilor/sessionlog/{sessionId}")]
        [HttpGet]
        public ActionResult Get(string sessionId)
        {
            Guid id;

            // An id that is not a GUID gets a 404 rather than a 400, the same as an unknown
            // session.
            if (!Guid.TryParse(sessionId, out id))
            {
                return this.NotFound();
            }

            // SingleOrDefault throws if two logs share a session ID, so SessionId is expected to
            // be unique.
            TestLog testLog = this.testLogRepo.Context.TestLogs.Where(t => t.SessionId == id).SingleOrDefault();

            if (testLog == null)
            {
                return this.NotFound();
            }

            // The permanent redirect points at Get(int), so clients may cache the mapping from
            // session to log ID. The ambient sessionId is cleared, or this action's own route
            // (also named Get) would be chosen, with the id as a query string.
            return this.RedirectToActionPermanent("Get", new { id = testLog.TestLogId, sessionId = (string)null });
        }

        /// <summary>
        /// Gets the test log with the specified test log ID.
        /// </summary>
        /// <param name="id">
        /// The ID of the log to retrieve.
        /// </param>
        /// <returns>
        /// A test log with the specified ID.
        /// </returns>
        [Route("wd/hub/dalrilor/testlog/{id}")]
        [HttpGet]
        public ActionResult Get(int id)
        {
            TestLog testLog = this.testLogRepo.Context.TestLogs
                .Include(t => t.TestLogEntries)
                .Where(t => t.TestLogId == id)
                .SingleOrDefault();

            if (testLog == null)
            {
                return this.NotFound();
            }

            // Entries are copied into new objects without Screenshot, so the listing stays small;
            // screenshots are fetched one by one through GetScreenshot.
            var entries = testLog.TestLogEntries.Select(entry =>
            {
                return new TestLogEntry()
                {
                    Duration = entry.Duration,
                    Header = entry.Header,
                    HasScreenshot = entry.HasScreenshot,
                    TestLogEntryId = entry.TestLogEntryId,
                    Success = entry.Success,
                    Timestamp = entry.Timestamp,
                    Type = entry.Type,
                    Widget = entry.Widget
                };
            });

            return this.Ok(entries);
        }

        /// <summary>
        /// Exports a test log to a ZIP file.
        /// </summary>
        /// <param name="id">
        /// The ID of the log to retrieve.
        /// </param>
        /// <returns>
        /// A ZIP file which contains the test log with the specified ID.
        /// </returns>
        [Route("wd/hub/dalrilor/testlog/{id}/export")]
        [HttpGet]
        public ActionResult Export(int id)
        {
            // Application, Device and OperatingSystem are loaded eagerly, because otherwise they
            // would be null in the exported JSON.
            TestLog testLog = this.testLogRepo.Context.TestLogs
                .Include(t => t.TestLogEntries)
                .Include(t => t.Application)
                .Include(t => t.Device)
                .Include(t => t.OperatingSystem)
                .Where(t => t.TestLogId == id)
                .SingleOrDefault();

            if (testLog == null)
            {
                return this.NotFound();
            }

            var export = new TestLogExport()
            {
                Application = testLog.Application,
                Device = testLog.Device,
                ErrorMessage = testLog.ErrorMessage,
                Name = testLog.Name,
                OperatingSystem = testLog.OperatingSystem,
                Outcome = testLog.Outcome,
                Passed = testLog.Passed,
                SessionId = testLog.SessionId,
                StackTrace = testLog.StackTrace,
                Started = testLog.Started,
                TestLogEntries = testLog.TestLogEntries,
                TestLogId = testLog.TestLogId
            };

            // The archive is written to a temporary file rather than memory, because screenshots
            // can make it large.
            var tempFile = new TempFileStream();
            var zip = ZipArchiveFactory.Create(tempFile);

            // Navigation properties point back at their parents, so loops are skipped rather than
            // failing serialization.
            var jsonSerializerSettings = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            var testLogJson = JsonConvert.SerializeObject(export, jsonSerializerSettings);
            var testLogBytes = Encoding.UTF8.GetBytes(testLogJson);

            using (var stream = new MemoryStream(testLogBytes))
            {
                zip.CreateEntry("testLog.json", stream);
            }

            // Screenshot file names use the entry ID, so an importer can pair each PNG with its
            // entry in testLog.json.
            foreach (var entry in testLog.TestLogEntries)
            {
                // Entries flagged as having a screenshot but holding no bytes are skipped, so no
                // empty PNG entries are written.
                if (entry.HasScreenshot && entry.Screenshot != null && entry.Screenshot.Length > 0)
                {
                    using (var stream = new MemoryStream(entry.Screenshot))
                    {
                        zip.CreateEntry($"screenshot_{entry.TestLogEntryId}.png", stream);
                    }
                }
            }

            // The stream is handed to the file result, which owns it from here on.
            return this.File(tempFile, "application/octet-stream", $"testLog-{testLog.TestLogId}.zip");
        }

        /// <summary>
        /// Deletes the test log with the specified test log ID.
        /// </summary>
        /// <param name="id">
        /// The ID of the log to delete.
        /// </param>
        /// <returns>
        /// An HTTP response that indicates whether the test log was deleted.
        /// </returns>
        [Route("wd/hub/dalrilor/testlog/{id}")]
        [HttpDelete]
        public ActionResult Delete(int id)
        {
            // Entries are loaded with the log so that EF Core tracks them and can remove them
            // along with their parent.
            TestLog testLog = this.testLogRepo.Context.TestLogs
                .Include(t => t.TestLogEntries)
                .Where(t => t.TestLogId == id)
                .SingleOrDefault();

            if (testLog == null)
            {
                return this.NotFound();
            }

            this.testLogRepo.Context.TestLogs.Remove(testLog);
            this.testLogRepo.Context.SaveChanges();

            return this.Ok();
        }

        [Route("wd/hub/dalrilor/testlog/{id}/{childId}")]
        [HttpGet]
        public IActionResult GetScreenshot(int id, int childId)
        {
            // Only childId is used to look up the entry, so a screenshot is found even when id
            // names a different log.
            var testLogEntry = this.testLogRepo.Context.TestLogEntries.Where(t => t.TestLogEntryId == childId).SingleOrDefault();

            var screenshot = testLogEntry?.Screenshot;

            // A missing entry and an entry without a screenshot both give a 404.
            if (screenshot == null)
            {
                return this.NotFound();
            }

            var fileResult = new FileContentResult(screenshot, Microsoft.Net.Http.Headers.MediaTypeHeaderValue.Parse("image/png"));
            return fileResult;
        }

        /// <summary>
        /// Imports test logs which are posted as HTTP form files.
        /// </summary>
        /// <param name="files">
        /// The test log files to import.
        /// </param>
        /// <returns>
        /// An HTTP response that indicates whether the files were imported successfully.
        /// </returns>
        [Route("wd/hub/dalrilor/testlog/")]
        [HttpPost]
        public OkResult Post(IEnumerable<IFormFile> files)
        {
            // A null collection throws and does not give a 400; an empty collection imports
            // nothing and still returns 200.
            if (files == null)
            {
                throw new ArgumentNullException(nameof(files));
            }

            foreach (var file in files)
            {
                // Each file is imported on its own, so a failure partway leaves the earlier files
                // imported.
                using (var fileStream = file.OpenReadStream())
                {
                    this.testLogRepo.Import(fileStream);
                }
            }

            return this.Ok();
        }
    }
}
