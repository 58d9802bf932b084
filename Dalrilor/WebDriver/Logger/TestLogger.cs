using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.WebDriver.Backend;
using Dalrilor.WebDriver.Backend.Dal;
using Dalrilor.WebDriver.Backend.Models;
using System.Threading.Tasks;
using Models = Dalrilor.WebDriver.Backend.Models;
using OperatingSystem = Dalrilor.WebDriver.Backend.Models.OperatingSystem;
using Device = Dalrilor.WebDriver.Backend.Models.Device;

namespace Dalrilor.WebDriver.Logger
{
    /// <summary>
    /// A <see cref="ITestLogger"/> that logs test results to WebDriver's
    /// TestLogger database.
    /// </summary>
    public class TestLogger : ITestLogger
    {
        /// <summary>
        /// The <see cref="ITestLogRepo"/> to which the log messages should
        /// be written.
        /// </summary>
        private readonly ITestLogRepo repo;

        /// <summary>
        /// A value indicating whether this <see cref="TestLogger"/> has been
        /// disposed.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Replaced clients are unsubscribed and disposed, so only the current client feeds the
        /// buffer.
        /// </summary>
        private IDeviceLogClient deviceLogClient;
        /// <summary>
        /// Holds device log text received since the last log entry; it is locked on its own so
        /// device events do not wait on database work under syncRoot.
        /// </summary>
        private StringBuilder deviceLogBuffer = new StringBuilder();

        /// <summary>
        /// The object to use for synchronization. This object makes sure we only
        /// log one execution at the same time.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="TestLogger"/> class.
        /// </summary>
        /// <param name="repo">
        /// An <see cref="ITestLogRepo"/> instance to which the log entries should be written.
        /// </param>
        public TestLogger(ITestLogRepo repo)
        {
            if (repo == null)
            {
                throw new ArgumentNullException(nameof(repo));
            }

            this.repo = repo;
        }

        public bool SupportsScreenshots => true;

        internal StringBuilder DeviceLogBuffer
        {
            get => this.deviceLogBuffer;
        }

        public void SetDeviceLogClient(IDeviceLogClient deviceLogClient)
        {
            this.EnsureNotDisposed();

            if (deviceLogClient == null)
            {
                throw new ArgumentNullException(nameof(deviceLogClient));
            }

            // Unsubscribing before disposing keeps a late event from the old client from writing
            // into the buffer.
            if (this.deviceLogClient != null)
            {
                this.deviceLogClient.MessageReceived -= this.OnDeviceMessageReceived;
                this.deviceLogClient.Dispose();
            }

            this.deviceLogClient = deviceLogClient;
            deviceLogClient.MessageReceived += this.OnDeviceMessageReceived;
        }

        public int SessionCreating(App app, IDevice device)
        {
            this.EnsureNotDisposed();

            // We could have a .NET SDK biding that uses many interfaces from
            // different threads, which means that the context might be used from
            // multiple threads at the same time (which is not supported by EFCore)
            // so we use a lock here.
            lock (this.syncRoot)
            {
                // Each lookup may insert and save its own row before the test log is saved.
                var dbApp = this.GetApp(app);
                var dbDevice = this.GetDevice(device);
                var dbDeviceOs = this.GetOperatingSystem(device);
                var testLog = new TestLog
                {
                    Started = DateTime.Now,
                    Application = dbApp,
                    Device = dbDevice,
                    OperatingSystem = dbDeviceOs,
                    Outcome = TestOutcome.InProgress,
                    Name = $"{app} on {device} - {DateTime.UtcNow}",
                    Passed = true
                };

                this.repo.Context.TestLogs.Add(testLog);
                this.repo.Context.SaveChanges();

                // The id is filled in by SaveChanges; the caller passes it to AddSessionGuid to
                // link the session GUID, which every other lookup uses.
                return testLog.TestLogId;
            }
        }

        public void SessionRuntimeException(Guid sessionId, Exception ex)
        {
            this.EnsureNotDisposed();

            lock (this.syncRoot)
            {
                // Single throws if no test log, or more than one, has this session id, for example
                // before AddSessionGuid has run.
                var testLog = this.GetTestLog(sessionId);
                testLog.Outcome = TestOutcome.Error;
                testLog.ErrorMessage = ex == null ? null : ex.Message;
                testLog.StackTrace = ex == null ? null : ex.StackTrace;
                testLog.Passed = false;
                this.repo.Context.SaveChanges();
            }
        }

        /// <summary>
        /// Called by LoggingInterpreter whenever a command has finished executing.
        /// </summary>
        /// <param name="sessionId">
        /// The ID of the session.
        /// </param>
        /// <param name="message">
        /// A message associated with the test log entry.
        /// </param>
        /// <param name="widget">
        /// The selector used to locate the UI widget that was modified,
        /// if any.
        /// </param>
        /// <param name="success">
        /// A value indicating whether the test was executed successfully.
        /// </param>
        /// <param name="timeStamp">
        /// The time stamp at which the test log entry was executed.
        /// </param>
        /// <param name="duration">
        /// The time that it took to execute the command.
        /// </param>
        /// <param name="screenshot">
        /// The screenshot.
        /// </param>
        public Task LogMessage(Guid sessionId, string message, string widget, bool success, DateTime timeStamp, TimeSpan duration, Task<byte[]> screenshot)
        {
            this.EnsureNotDisposed();

            lock (this.syncRoot)
            {
                var testLog = this.GetTestLog(sessionId);

                string buffer = null;
                // Reading and clearing under one lock means each device log line belongs to
                // exactly one entry, even while messages keep arriving.
                lock (this.deviceLogBuffer)
                {
                    buffer = this.deviceLogBuffer.ToString();
                    this.deviceLogBuffer.Clear();
                }

                byte[] screenshotData = null;
                try
                {
                    // Blocks on the screenshot task while syncRoot is held. A faulted screenshot
                    // is ignored and the entry is stored without one.
                    screenshotData = screenshot?.Result;
                }
                catch
                {
                    // By design
                }

                var logEntry = new TestLogEntry
                {
                    Duration = duration,
                    HasScreenshot = screenshotData != null,
                    Header = message,
                    Screenshot = screenshotData,
                    Success = success,
                    Timestamp = timeStamp,
                    Type = "info",
                    Widget = widget,
                    DeviceLog = buffer,
                };

                testLog.TestLogEntries.Add(logEntry);

                // One failed step fails the whole session; a later success never sets Passed back
                // to true.
                if (!success)
                {
                    testLog.Passed = false;
                    testLog.Outcome = TestOutcome.Failed;
                }

                this.repo.Context.SaveChanges();
                // The work is synchronous, so the task is already complete when returned.
                return Task.CompletedTask;
            }
        }

        public void AddSessionGuid(int testLogId, Guid id)
        {
            this.EnsureNotDisposed();

            lock (this.syncRoot)
            {
                var testLog = this.GetTestLog(testLogId);
                testLog.SessionId = id;
                this.repo.Context.SaveChanges();
            }
        }

        public void SessionCompleted(Guid sessionId)
        {
            this.EnsureNotDisposed();

            lock (this.syncRoot)
            {
                // A session that ends with no failed step or error has passed.
                var testLog = this.GetTestLog(sessionId);
                if (testLog.Outcome == TestOutcome.InProgress)
                {
                    testLog.Outcome = TestOutcome.Passed;
                }

                this.repo.Context.SaveChanges();
            }
        }

        public void Dispose()
        {
            // There is no guard against a second call, so the repo and the client may be disposed
            // twice.
            this.repo.Dispose();

            if (this.deviceLogClient != null)
            {
                this.deviceLogClient.MessageReceived -= this.OnDeviceMessageReceived;
                this.deviceLogClient.Dispose();
            }

            this.disposed = true;
        }

        /// <summary>
        /// Ensures that the current instance has not been disposed yet.
        /// </summary>
        protected void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(TestLogger));
            }
        }

        protected void OnDeviceMessageReceived(object sender, string message)
        {
            // Throws ObjectDisposedException if an event arrives after Dispose.
            this.EnsureNotDisposed();

            lock (this.deviceLogBuffer)
            {
                this.deviceLogBuffer.Append(message);
            }
        }

        /// <summary>
        /// Gets the model object for a <see cref="IDevice"/>. If the device does
        /// not exist in the WebDriverDb yet, a new instance is created.
        /// </summary>
        /// <param name="device">
        /// The device for which to obtain a model.
        /// </param>
        /// <returns>
        /// The corresponding <see cref="Device" /> object.
        /// </returns>
        private Device GetDevice(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // The serial number is the lookup key, so a device without one could not be matched to
            // its row.
            if (device.UniqueId == null)
            {
                throw new ArgumentOutOfRangeException(nameof(device), "The device must have a valid unique ID");
            }

            // SingleOrDefault throws if more than one device row has the same serial number.
            var testDevice = this.repo.Context.Devices.SingleOrDefault(d => d != null && d.SerialNumber == device.UniqueId);

            if (testDevice != null)
            {
                return testDevice;
            }

            testDevice = new Device
            {
                CpuType = device.Configuration.CpuType,
                Manufacturer = device.Manufacturer,
                Model = device.Model,
                Name = device.Name,
                Provider = device.ProviderId.ToString(),
                ScreenHeight = device.Resolution.Height,
                ScreenWidth = device.Resolution.Width,
                SerialNumber = device.UniqueId
            };

            this.repo.Context.Devices.Add(testDevice);
            this.repo.Context.SaveChanges();

            return testDevice;
        }

        /// <summary>
        /// Gets the model object for an <see cref="App"/>. If the application does
        /// not exist in the WebDriverDb yet, a new instance is created.
        /// </summary>
        /// <param name="app">
        /// The app for which to obtain a model.
        /// </param>
        /// <returns>
        /// The corresponding <see cref="Models.Application" /> object.
        /// </returns>
        private Backend.Models.Application GetApp(App app)
        {
            if (app == null)
            {
                return null;
            }

            // An app is identified by its ID and version together, so each new version gets its
            // own row.
            var testApp = this.repo.Context.Applications.SingleOrDefault(a => a.ID == app.AppId && a.Version == app.Version);
            if (testApp != null)
            {
                return testApp;
            }

            try
            {
	            testApp = new Backend.Models.Application
	            {
	                File = System.IO.Path.GetFileName(app.AppPath),
	                FileSize = new System.IO.FileInfo(app.AppPath).Length,
	                ID = app.AppId,
	                Version = app.Version
	            };

	            this.repo.Context.Applications.Add(testApp);
	            this.repo.Context.SaveChanges();
            }
            catch(DbUpdateException)
            {
                // There might be a race condition where multiple sessions try to
                // add the same application. That shouldn't happen but can't be ruled out completely.
                testApp = this.repo.Context.Applications.SingleOrDefault(a => a.ID == app.AppId && a.Version == app.Version);

                // If there's some other issue that caused SaveChanges to fail, then we want
                // to raise an exception.
                if (testApp == null)
                {
                    // Rethrows when the row still cannot be found, so a failure unrelated to the
                    // duplicate is not hidden.
                    throw;
                }
            }

            return testApp;
        }

        /// <summary>
        /// Gets the model object for an <see cref="IDevice"/>. If the operating system does
        /// not exist in the WebDriverDb yet, a new instance is created.
        /// </summary>
        /// <param name="device">
        /// The device for which to obtain an operating system model.
        /// </param>
        /// <returns>
        /// The corresponding <see cref="OperatingSystem" /> object.
        /// </returns>
        private OperatingSystem GetOperatingSystem(IDevice device)
        {
            // The OS is matched on the name and version strings; there is no duplicate-insert
            // handling here, unlike GetApp.
            var testDeviceOs = this.repo.Context.OperatingSystems.SingleOrDefault(os => os.Name == device.Configuration.OperatingSystem.ToString() && os.Version == device.Configuration.OperatingSystemVersion.ToString());

            if (testDeviceOs != null)
            {
                return testDeviceOs;
            }

            testDeviceOs = new OperatingSystem
            {
                Name = device.Configuration.OperatingSystem.ToString(),
                Version = device.Configuration.OperatingSystemVersion.ToString(),
            };

            this.repo.Context.OperatingSystems.Add(testDeviceOs);
            this.repo.Context.SaveChanges();

            return testDeviceOs;
        }

        /// <summary>
        /// Gets the <see cref="TestLog"/> with the specified <paramref name="testLogId"/>.
        /// </summary>
        /// <param name="testLogId">The ID of the test log.</param>
        /// <returns>The corresponding <see cref="TestLog"/>.</returns>
        private TestLog GetTestLog(int testLogId)
        {
            // Single throws if the id is unknown.
            return this.repo.Context.TestLogs.Single(t => t.TestLogId == testLogId);
        }

        private TestLog GetTestLog(Guid sessionId)
        {
            return this.repo.Context.TestLogs.Single(t => t.SessionId == sessionId);
        }
    }
}
