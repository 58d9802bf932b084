/*
 * Writes one structured log entry for each step of launching, observing, resuming and killing
 * device processes, and for output, method invoke requests and process deaths, through one shared
 * instance whose Logger callers may replace. Each public method checks the Information level first
 * and then logs with a fixed event ID and message template. Until a real logger is assigned, the
 * default NullLogger reports every level disabled, so every call does nothing.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Dalrilor.Instruments
{
    /// <summary>
    /// Provides logging information about Instruments sessions.
    /// </summary>
    internal class InstrumentsEventSource
    {
        /// <summary>
        /// One process-wide instance with a private setter, so replacing Logger on it, as
        /// InstrumentsEventSources.Initialize does, changes the destination for every caller at
        /// once.
        /// </summary>
        public static InstrumentsEventSource Instance { get; private set; } = new InstrumentsEventSource();

        /// <summary>
        /// Starts as NullLogger.Instance rather than null, but the public setter still accepts
        /// null, which IsEnabled guards against.
        /// </summary>
        public ILogger Logger { get; set; } = NullLogger.Instance;

        public void LaunchSuspendedProcess(string devicePath, string bundleIdentifier)
        {
            // Testing the level before calling Log skips building the params argument array and
            // boxing the values when Information is filtered out.
            if (this.IsEnabled(LogLevel.Information))
            {
                // Event IDs 1 to 11 are distinct within this class but recur in
                // XcuiTestEventSource, so filters should also use the category, which
                // CreateLogger<T> takes from the type name.
                this.Logger.Log(LogLevel.Information, new EventId(1, "LaunchSuspendedProcess"), "Launching a suspended process using path {0} and bundle identifier {1}", devicePath, bundleIdentifier);
            }
        }

        public void StartObservingPid(int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(2, "StartObservingPid"), "Starting observing process with pid {0}", pid);
            }
        }

        public void ResumePid(int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(3, "ResumePid"), "Resuming process with pid {0}", pid);
            }
        }

        public void StopObservingPid(int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(4, "StopObservingPid"), "Stopping observing process with pid {0}", pid);
            }
        }

        public void KillPid(int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(5, "KillPid"), "Killing process with pid {0}", pid);
            }
        }

        public void GetProcessIdentifierForBundleIdentifier(string bundleIdentifier)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(6, "GetProcessIdentifierForBundleIdentifier"), "Getting process identifier for bundle identifier {0}", bundleIdentifier);
            }
        }

        public void MethodInvokeRequestReceived(string className, string name)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(7, "MethodInvokeRequestReceived"), "Got method invoke request for class {0}, method {1}", className, name);
            }
        }

        public void OutputReceived(double timestamp, int processId, string output)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(8, "OutputReceived"), "Got process output at {0} for pid {1}: {2}", timestamp, processId, output);
            }
        }

        public void ProcessDied(int processId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(9, "ProcessDied"), "Process with pid {0} died.", processId);
            }
        }

        public void LaunchedSuspendedProcess(string devicePath, string bundleIdentifier, int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(10, "LaunchedSuspendedProcess"), "Launched suspended process from path {0} and bundle identifier {1}: process id {2}.", devicePath, bundleIdentifier, pid);
            }
        }

        public void GotProcessIdentifierForBundleIdentifier(string bundleIdentifier, int pid)
        {
            if (IsEnabled(LogLevel.Information))
            {
                // This template uses named placeholders, so the entry's structured properties are
                // called pid and bundleIdentifier, matching the order of the arguments.
                this.Logger.Log(LogLevel.Information, new EventId(11, "GotProcessIdentifierForBundleIdentifier"), "Got process identifier {pid} for bundle identifier {bundleIdentifier}.", pid, bundleIdentifier);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // Returns false for a null Logger, so no method here calls Log on null.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
