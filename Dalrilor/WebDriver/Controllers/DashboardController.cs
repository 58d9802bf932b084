/*
 * Builds a test-results dashboard and its drill-down pages from the test log repository's context.
 * Index loads logs with their related rows into memory, then computes key statistics and pass/fail
 * counts by test, device, operating system, application and manufacturer. Details lists logs
 * matching one dimension chosen by a string key. SessionLog turns a session GUID into a log id and
 * redirects to TestLog, which shows either every log or one log with its entries.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Dalrilor.WebDriver.Backend.Dal;
using Dalrilor.WebDriver.Backend.Models;
using Dalrilor.WebDriver.Models;

namespace Dalrilor.WebDriver.Controllers
{
    public class DashboardController : Controller
    {
        /// <summary>
        /// Injected repository whose Context is the only data source for every action here.
        /// </summary>
        ITestLogRepo testLogRepo;

        public DashboardController(ITestLogRepo testLogRepo)
        {
            this.testLogRepo = testLogRepo;
        }

        public ViewResult Index()
        {
            // Turns off change tracking on the shared context so the read-only queries below don't
            // track entities; the setting stays on that context instance afterwards.
            this.testLogRepo.Context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

            DashboardData data = new DashboardData();

            // The Any() checks matter because averaging zero rows would fail, so an empty table
            // reports 0.
            data.KeyStatistics = new KeyStatistics()
            {
                AverageFileSize = this.testLogRepo.Context.Applications.Any() ? (int)this.testLogRepo.Context.Applications.Average(a => a.FileSize) : 0,
                Devices = this.testLogRepo.Context.Devices.Count(),
                DeviceTime = this.testLogRepo.Context.TestLogs.Any() ? (int)this.testLogRepo.Context.TestLogs.Include(x => x.TestLogEntries).AsEnumerable().Sum(l =>
                {
                    // A log's device time runs from Started to its latest entry timestamp; a log
                    // with no entries ends at its start and adds 0. For example, a start of 10:00
                    // and a last entry at 10:07:30 add 7.5 minutes, and the int cast truncates the
                    // final sum.
                    var start = l.Started;
                    DateTime end = l.TestLogEntries.Any() ? l.TestLogEntries.Max(e => e.Timestamp) : start;
                    // A last entry earlier than the start also adds 0, so the total never goes
                    // negative.
                    return end > start ? (end - start).TotalMinutes : 0;

                }) : 0,
                OperatingSystems = this.testLogRepo.Context.TestLogs.Include(x => x.OperatingSystem).AsEnumerable().GroupBy(l => new { l.OperatingSystem.Name, l.OperatingSystem.Version }).Count(),
            };

            // Each test-name and device pair passes only if every run of it has Passed equal to
            // true. For example, three runs of one test on one device with one failure make that
            // pair fail.
            var testPosition = from testLog in this.testLogRepo.Context.TestLogs.Include(t => t.Device).AsEnumerable()
                               group testLog by new { testLog.Name, testLog.Device } into g
                               select new
                               {
                                   name = g.Key.Name,
                                   device = g.Key.Device,
                                   passed = g.All(t => t.Passed == true)
                               };

            // A test counts as passed only when it passed on every device it ran on.
            var testGroups = from testLog in testPosition
                             group testLog by testLog.name into g
                             select new
                             {
                                 name = g.Key,
                                 passed = g.All(t => t.passed)
                             };

            // A device counts as passed only when every test run on it passed.
            var deviceGroups = from testLog in testPosition
                               group testLog by testLog.device into g
                               select new
                               {
                                   device = g.Key,
                                   passed = g.All(t => t.passed)
                               };

            // testPosition and these groupings are deferred, so each Count re-runs the database
            // query. With two passing tests and one failing test, this gives Passed 2 and Failed
            // 1.
            data.ResultsByTest = new DashboardGraph()
            {
                Passed = testGroups.Where(t => t.passed).Count(),
                Failed = testGroups.Where(t => !t.passed).Count()
            };

            data.ResultsByDeviceAggregated = new DashboardGraph()
            {
                Passed = deviceGroups.Where(t => t.passed).Count(),
                Failed = deviceGroups.Where(t => !t.passed).Count()
            };

            // Title joins name and version with a space, the same form Details compares against
            // for "os-version".
            data.ResultsByOperatingSystem = from g in this.testLogRepo.Context.TestLogs.Include(t => t.OperatingSystem).AsEnumerable().GroupBy(l => new { l.OperatingSystem.Name, l.OperatingSystem.Version })
                                            select new DashboardTableGraph()
                                            {
                                                Title = g.Key.Name + " " + g.Key.Version,
                                                Failed = g.Where(l => l.Passed == false).Count(),
                                                Passed = g.Where(l => l.Passed == true).Count(),
                                            };

            // The grouping key holds the OperatingSystem entity itself, and the title uses that
            // object's string form.
            data.ResultsByDevice = from g in this.testLogRepo.Context.TestLogs.Include(t => t.OperatingSystem).Include(t => t.Device).AsEnumerable().GroupBy(l => new { l.Device.Name, l.OperatingSystem })
                                            select new DashboardTableGraph()
                                            {
                                                Title = $"{g.Key.Name} {g.Key.OperatingSystem}",
                                                Failed = g.Where(l => l.Passed == false).Count(),
                                                Passed = g.Where(l => l.Passed == true).Count(),
                                            };

            data.ResultsByApplication = from g in this.testLogRepo.Context.TestLogs.Include(t => t.Application).AsEnumerable().GroupBy(l => new { l.Application.ID, l.Application.Version })
                                        select new DashboardTableGraph()
                                        {
                                            Title = g.Key.ID + " " + g.Key.Version,
                                            Failed = g.Where(l => l.Passed == false).Count(),
                                            Passed = g.Where(l => l.Passed == true).Count(),
                                        };

            // Manufacturer strings are the group keys, so each distinct spelling gets its own row.
            data.ResultsByManufacturer = from g in this.testLogRepo.Context.TestLogs.Include(t => t.Device).AsEnumerable().GroupBy(l => l.Device.Manufacturer)
                                         select new DashboardTableGraph()
                                         {
                                             Title = g.Key,
                                             Failed = g.Where(l => l.Passed == false).Count(),
                                             Passed = g.Where(l => l.Passed == true).Count(),
                                         };

            // The ResultsBy sequences are still deferred and run when the view enumerates them.
            return View(data);
        }

        /// <summary>
        /// dimension chooses which filter gets value. An unrecognised dimension leaves every filter
        /// null, so all logs are listed, newest first.
        /// </summary>
        public ViewResult Details(string dimension, string value)
        {
            this.testLogRepo.Context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

            string? operatingSystem = null;
            string? formFactor = null;
            string? manufacturer = null;

            switch (dimension)
            {
                case "os-version":
                    operatingSystem = value;
                    break;

                case "form-factor":
                    formFactor = value;
                    break;

                case "manufacturer":
                    manufacturer = value;
                    break;
            }

            // Filtering happens in memory after all logs and their related rows are loaded. The
            // operating system match rebuilds "Name Version" for each log.
            var logs = from t in this.testLogRepo.Context.TestLogs.Include(t => t.Application).Include(t => t.Device).Include(t => t.OperatingSystem).AsEnumerable()
                       where (operatingSystem == null || t.OperatingSystem.Name + " " + t.OperatingSystem.Version == operatingSystem) &&
                             (manufacturer == null || t.Device.Manufacturer == manufacturer)
                       orderby t.Started descending
                       select t;

            return View(logs);
        }

        [HttpGet]
        public ActionResult SessionLog(string sessionId)
        {
            // A sessionId that isn't a GUID returns 404 without querying.
            if (!Guid.TryParse(sessionId, out Guid id))
            {
                return this.NotFound();
            }

            // SingleOrDefault throws if more than one log has the same session id.
            TestLog? testLog = this.testLogRepo.Context.TestLogs.Where(t => t.SessionId == id).SingleOrDefault();

            if (testLog is null)
            {
                return this.NotFound();
            }

            // Sends a permanent redirect to the TestLog action, keyed by the log's numeric id.
            return this.RedirectToActionPermanent("TestLog", new { id = testLog.TestLogId });
        }

        /// <summary>
        /// A null id shows every log without related data. Otherwise one log is shown, or 404 if
        /// none has that id.
        /// </summary>
        public ActionResult TestLog(int? id)
        {
            if (id is null)
            {
                var logsOnly = this.testLogRepo.Context.TestLogs.AsEnumerable();
                return View("TestLogIndex", logsOnly);
            }
            else
            {
                // The includes load the entries, application, device and operating system for the
                // view.
                TestLog? testLog = this.testLogRepo
                    .Context.TestLogs.Include(t => t.TestLogEntries).Include(t => t.Application).Include(t => t.Device).Include(t => t.OperatingSystem)
                    .Where(t => t.TestLogId == id).SingleOrDefault();

                if (testLog is null)
                {
                    return this.NotFound();
                }

                return View(testLog);
            }
        }
    }
}
