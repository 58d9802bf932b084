/*
 * Logs the lifecycle of launched executables (construction, start, each output line and exit)
 * through one shared instance whose Logger starts out null. Event IDs run from 1 to 7 across the
 * methods. Standard output is logged at Debug, error output at Error, and everything else at
 * Information.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;

namespace Dalrilor.Common
{
    internal class ProcessExecutorEventSource
    {
        public static ProcessExecutorEventSource Instance { get; private set; } = new ProcessExecutorEventSource();

        public ILogger Logger { get; set; }

        /// <summary>
        /// Flattens the environment into one "key = value" line per variable and forwards it to the
        /// string overload, which logs with event ID 2. The Information check here skips building
        /// that text when it would be discarded.
        /// </summary>
        public void StartProcess(string filename, string arguments, string workingDirectory, StringDictionary environmentVariables)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                StringBuilder environmentVariableBuilder = new StringBuilder();

                // StringDictionary.Keys is a non-generic collection, so each key comes back as
                // object and is cast to string to read its value.
                foreach (var key in environmentVariables.Keys)
                {
                    var value = environmentVariables[(string)key];
                    environmentVariableBuilder.AppendFormat("{0} = {1}", key, value);
                    environmentVariableBuilder.AppendLine();
                }

                this.StartProcess(filename, arguments, workingDirectory, environmentVariableBuilder.ToString());
            }
        }

        public void Initialize(string filename, string arguments)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(1, nameof(Initialize)),
                    "Creating a new instance of the ProcessConstructor class for the executable at {0} with arguments {1}",
                    filename, arguments);
            }
        }

        public void StartProcess(string filename, string arguments, string workingDirectory, string environmentVariables)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(2, nameof(StartProcess)),
                    "Starting executable {0} with arguments {1} in working directory {2} and with environment variables {3}",
                    filename, arguments, workingDirectory, environmentVariables);
            }
        }

        public void ProcessStarted(string filename, string arguments, int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(5, nameof(ProcessStarted)),
                    "Executable {0} with arguments {1} is running with process ID {2}",
                    filename, arguments, pid);
            }
        }

        /// <summary>
        /// Called once per redirected stderr line, and also for the final end-of-stream callback,
        /// where data is null and is logged as such.
        /// </summary>
        public void ErrorOutputReceived(int pid, string data)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(
                    new EventId(3, nameof(ErrorOutputReceived)),
                    "Process {0}: error: {1}",
                    pid, data);
            }
        }

        /// <summary>
        /// Logged at Debug rather than Information, so ordinary output lines appear only when debug
        /// logging is enabled.
        /// </summary>
        public void StandardOutputReceived(int pid, string data)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(
                    new EventId(4, nameof(StandardOutputReceived)),
                    "Process {0}: {1}",
                    pid, data);
            }
        }

        /// <summary>
        /// The caller reports the exit code only after both output streams have signalled
        /// end-of-stream.
        /// </summary>
        public void ProcessExited(int pid, int code)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(6, nameof(ProcessExited)),
                    "Process {0} exited with code {1}",
                    pid, code);
            }
        }

        public void ProcessDoesNotExist(int pid, string processName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(7, nameof(ProcessDoesNotExist)),
                    "Process {1} with pid {0} does not exist",
                    pid, processName);
            }
        }

        /// <summary>
        /// Returns false while Logger is null, which makes every method here a no-op until a logger
        /// is assigned.
        /// </summary>
        private bool IsEnabled(LogLevel level) => this.Logger != null && this.Logger.IsEnabled(level);
    }
}
