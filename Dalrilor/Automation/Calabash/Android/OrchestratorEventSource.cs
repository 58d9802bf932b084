/*
 * Records the steps of an Android test run through one shared Instance and an optional ILogger:
 * end point registration, test server detection and killing, application launch, Selendroid
 * shutdown, and hash or status problems. Each method first checks IsEnabled for its own level and
 * only then calls ILogger.Log, passing its own event id (1 to 15) with its method name as the
 * event name. Until a caller assigns Logger, every method returns without logging anything.
 */
using Microsoft.Extensions.Logging;
using Dalrilor.Runtime;

namespace Dalrilor.Automation.Calabash.Android
{
    /// <summary>
    /// Its only state is Logger, so every caller that shares Instance also shares whatever logger
    /// was last assigned.
    /// </summary>
    internal class OrchestratorEventSource
    {
        /// <summary>
        /// Created once when the type initializes; the private setter stops outside code from
        /// replacing it, so callers can only change its Logger.
        /// </summary>
        public static OrchestratorEventSource Instance { get; private set; } = new OrchestratorEventSource();

        /// <summary>
        /// Null by default; each call reads it afresh, so a logger assigned later only affects
        /// events raised after that.
        /// </summary>
        public ILogger Logger { get; set; }

        public void EndPointRegistered(EndPointType endPointType, string endPoint)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // The id and name pair identifies the event to log consumers regardless of the
                // message text.
                this.Logger.Log(LogLevel.Information, new EventId(1, nameof(EndPointRegistered)), "Registered the {0} end point at {1}", endPointType, endPoint);
            }
        }

        public void AnyTestServerRunning(bool anyTestServerRunning)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(2, nameof(AnyTestServerRunning)), "A test server is running: {0}", anyTestServerRunning);
            }
        }

        public void ProcessInfoResult(string processInfoResult)
        {
            // Logged at Debug rather than Information, so the raw process info text appears only
            // when the logger enables Debug.
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(3, nameof(ProcessInfoResult)), "The value of /qmprocessinfo was: {0}", processInfoResult);
            }
        }

        public void OurTestServerRunning(bool ourTestServerRunning)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(4, nameof(OurTestServerRunning)), "Our test server is running: {0}", ourTestServerRunning);
            }
        }

        public void KillingTestServer()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(5, nameof(KillingTestServer)), "Killing the test server");
            }
        }

        public void KilledTestServer()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(6, nameof(KilledTestServer)), "Killed the test server");
            }
        }

        public void KillingAllTestServers()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // One event records both that killing a single server failed and that the fallback
                // of killing all servers follows.
                this.Logger.Log(LogLevel.Information, new EventId(7, nameof(KillingAllTestServers)), "Killing the test server failed; killing all test servers");
            }
        }

        public void LaunchingApplication()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(8, nameof(LaunchingApplication)), "Launching the application");
            }
        }

        public void SkippedLaunchingApplication()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(9, nameof(SkippedLaunchingApplication)), "Skipped launching the application because a test server was already running");
            }
        }

        public void KillingSelendroid(string device)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(10, nameof(KillingSelendroid)), "Killing the Selendroid server on device {0}", device);
            }
        }

        public void KilledSelendroid(string device)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(11, nameof(KilledSelendroid)), "Killed the Selendroid server on device {0}", device);
            }
        }

        public void KillingSelendroidFailed(string device, string exception)
        {
            // Error level, so it still shows when lower levels are filtered out; the exception
            // arrives already formatted as a string.
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(12, nameof(KillingSelendroidFailed)), "Failed to kill the Selendroid server on device {0}: {1}.", device, exception);
            }
        }

        public void SelendroidServerSessions(string sessions)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(13, nameof(SelendroidServerSessions)), "The Selendroid sessions running are {0}.", sessions);
            }
        }

        public void NoHashUtilityFound(string device, string app)
        {
            if (this.IsEnabled(LogLevel.Warning))
            {
                this.Logger.Log(LogLevel.Warning, new EventId(14, nameof(NoHashUtilityFound)), "A hash could not be calculated for the {1} file on device {0}. No suitable hash utility was found on the device", device, app);
            }
        }

        public void UnexpectedTestServerStatus(string content)
        {
            if (this.IsEnabled(LogLevel.Warning))
            {
                // The content is quoted so that an empty or whitespace response is still visible
                // in the log.
                this.Logger.Log(LogLevel.Warning, new EventId(15, nameof(UnexpectedTestServerStatus)), "The test server responsed with an unexpected ready status: '{0}'. Expected true or false.", content);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // Short-circuits on a null Logger so callers never check it, and it skips formatting
            // the arguments when the level is off.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
