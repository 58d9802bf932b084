/*
 * Gives the minitouch client one logging method per step: install, stopping old processes,
 * starting, connecting and console output. Each method checks IsEnabled and writes a fixed EventId
 * and message template to the assigned ILogger. The client reaches these methods through the
 * static Instance, so logging starts for every client once a Logger is assigned there. Until then,
 * each call returns without doing anything.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.Android.Mini
{
    /// <summary>
    /// Logs events that use the minitouch client.
    /// </summary>
    internal class MiniTouchEventSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MiniTouchEventSource"/> class.
        /// </summary>
        public MiniTouchEventSource()
        {
        }

        /// <summary>
        /// One shared instance for all clients. Nothing is logged until Logger is assigned.
        /// </summary>
        public static MiniTouchEventSource Instance { get; private set;  } = new MiniTouchEventSource();

        /// <summary>
        /// While this is null, every event method returns without logging.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Install calls this first, before it reads the device's ABI and SDK level.
        /// </summary>
        public void Installing(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Each method uses its own fixed EventId: 1–6, 8, 10, 11 and 15. A new event needs
                // a number not already in use.
                Logger.Log(LogLevel.Information, new EventId(1, nameof(Installing)), "Instaling minitouch on device '{0}'", serialNumber);
            }
        }

        /// <summary>
        /// apiLevel is the parsed ro.build.version.sdk value. For example, a device reporting 15
        /// fails the check against 16 and is logged here before the NotSupportedException is
        /// thrown.
        /// </summary>
        public void InstallFailedInvalidSdkLevel(string serialNumber, int apiLevel)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                Logger.Log(LogLevel.Error, new EventId(2, nameof(InstallFailedInvalidSdkLevel)), "Installing minitouch on device '{0}' failed because the device is at API level {1} which is not suported", serialNumber, apiLevel);
            }
        }

        /// <summary>
        /// Logged when the minitouch binary already exists. Install then returns without creating
        /// the directory or pushing the file.
        /// </summary>
        public void InstallSkippedAlreadyInstalled(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(3, nameof(InstallSkippedAlreadyInstalled)), "Skipping installation of minitouch on device '{0}' because minitouch is already present on the device.", serialNumber);
            }
        }

        /// <summary>
        /// Written only after the push succeeds. An early return or an exception in Install skips
        /// it.
        /// </summary>
        public void InstallCompleted(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(4, nameof(InstallCompleted)), "Successfully installed minitouch on device '{0}'.", serialNumber);
            }
        }

        public void StoppingMinitouch(string serialNumber, int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // pid is passed first. Message templates fill placeholders in the order they
                // appear, not by their numbers, so '{1}' receives the pid and '{0}' the serial
                // number.
                Logger.Log(LogLevel.Information, new EventId(5, nameof(StoppingMinitouch)), "Stopping minitouch with PID '{1}' on device '{0}'.", pid, serialNumber);
            }
        }

        /// <summary>
        /// Logged once the kill command finishes, before the client polls for the pid to disappear.
        /// </summary>
        public void StoppedMinitouch(string serialNumber, int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(6, nameof(StoppedMinitouch)), "Stopped minitouch with PID '{1}' on device '{0}'.", pid, serialNumber);
            }
        }

        /// <summary>
        /// command is the full path of the minitouch binary that the shell runs.
        /// </summary>
        public void StartingMinitouch(string serialNumber, string command)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(8, nameof(StartingMinitouch)), "Staring minitouch on device '{0}' using command '{1}'.", serialNumber, command);
            }
        }

        public void StartedMinicap(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Fires right after the shell command is launched without being awaited, so the
                // abstract socket may not exist yet.
                Logger.Log(LogLevel.Information, new EventId(10, nameof(StartedMinicap)), "Started minitouch on device '{0}'.", serialNumber);
            }
        }

        public void ConnectingToMinitouch(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Logged after port forwarding is set up and before the TcpClient connects to the
                // forwarded endpoint.
                Logger.Log(LogLevel.Information, new EventId(11, nameof(ConnectingToMinitouch)), "Connecting to minitouch running on device '{0}'.", serialNumber);
            }
        }

        /// <summary>
        /// Called for every line minitouch prints while it runs, so a chatty process produces one
        /// Information entry for each line.
        /// </summary>
        public void MinitouchConsoleOutputReceived(string serialNumber, string line)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(15, nameof(MinitouchConsoleOutputReceived)), "Received minitouch output on device '{0}': {1}.", serialNumber, line);
            }
        }

        /// <summary>
        /// Checks both a null Logger and a disabled level, so callers skip formatting when nothing
        /// would be written.
        /// </summary>
        private bool IsEnabled(LogLevel level)
        {
            // The && stops at a null Logger, so Logger.IsEnabled is only called when a logger has
            // been assigned.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
