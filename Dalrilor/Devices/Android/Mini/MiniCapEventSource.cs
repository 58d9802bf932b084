/*
 * Turns minicap client events into log entries through one shared instance. Each method asks
 * IsEnabled whether the Logger accepts its level, and only then writes one message under its own
 * numbered EventId, so a given kind of event always carries the same id. Nothing is written until
 * a caller assigns Logger, because IsEnabled reports false while it is null. Callers reach the
 * methods through Instance, which the static constructor creates before first use.
 */
namespace Dalrilor.Devices.Android.Mini
{
    using Microsoft.Extensions.Logging;

    internal class MiniCapEventSource
    {
        /// <summary>
        /// The runtime runs a static constructor once, before Instance is first read, so every
        /// caller shares this object and the Logger assigned to it.
        /// </summary>
        static MiniCapEventSource()
        {
            Instance = new MiniCapEventSource();
        }

        /// <summary>
        /// The private setter keeps callers from replacing the instance; to turn logging on or off,
        /// set Logger on this object instead.
        /// </summary>
        public static MiniCapEventSource Instance { get; private set; }

        /// <summary>
        /// Gets or sets the logger for the current object.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Install progress such as this event is written at Information level, so it is dropped
        /// when the logger only accepts warnings or errors.
        /// </summary>
        public void Installing(string serialNumber)
        {
            // Checking the level first means the argument array below is only allocated when the
            // entry will actually be written.
            if (this.IsEnabled(LogLevel.Information))
            {
                // Event ids run from 1 to 17 in declaration order, one per method, and nameof ties
                // each event name to its method name.
                this.Logger.LogInformation(eventId: new EventId(1, nameof(Installing)), message: "Instaling minicap on device '{0}'", args: new object[] { serialNumber });
            }
        }

        /// <summary>
        /// Written at Error level, so the rejected API level still shows when only errors are
        /// enabled; the client throws NotSupportedException right after this call.
        /// </summary>
        public void InstallFailedInvalidSdkLevel(string serialNumber, int apiLevel)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(eventId: new EventId(2, nameof(this.InstallFailedInvalidSdkLevel)), message: "Installing minicap on device '{0}' failed because the device is at API level {1} which is not suported", args: new object[] { serialNumber, apiLevel });
            }
        }

        public void InstallSkippedAlreadyInstalled(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(3, nameof(this.InstallSkippedAlreadyInstalled)), message: "Skipping installation of minicap on device '{0}' because minicap is already present on the device.", args: new object[] { serialNumber });
            }
        }

        public void InstallCompleted(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(4, nameof(this.InstallCompleted)), message: "Successfully installed minicap on device '{0}'.", args: new object[] { serialNumber });
            }
        }

        public void StoppingMinicap(string serialNumber, int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(5, nameof(this.StoppingMinicap)), message: "Stopping minicap with PID '{1}' on device '{0}'.", args: new object[] { pid, serialNumber });
            }
        }

        public void StoppedMinicap(string serialNumber, int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(6, nameof(this.StoppedMinicap)), message: "Stopped minicap with PID '{1}' on device '{0}'.", args: new object[] { pid, serialNumber });
            }
        }

        public void StoppingAllProcesses(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(7, nameof(this.StoppingAllProcesses)), message: "Stopping all minicap processes on device '{0}'.", args: new object[] { serialNumber });
            }
        }

        /// <summary>
        /// The full shell command is logged, including the library path and the virtual screen
        /// argument, so the exact minicap invocation can be read back from the log.
        /// </summary>
        public void StartingMinicap(string serialNumber, string command)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(8, nameof(this.StartingMinicap)), message: "Staring minicap on device '{0}' using command '{1}'.", args: new object[] { serialNumber, command });
            }
        }

        public void StartingMinicapFailed(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(eventId: new EventId(9, nameof(this.StartingMinicapFailed)), message: "Failed to start minicap on device '{0}'.", args: new object[] { serialNumber });
            }
        }

        public void StartedMinicap(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(10, nameof(this.StartedMinicap)), message: "Started minicap on device '{0}'.", args: new object[] { serialNumber });
            }
        }

        public void ConnectingToMinicap(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(11, nameof(this.ConnectingToMinicap)), message: "Connecting to minicap running on device '{0}'.", args: new object[] { serialNumber });
            }
        }

        /// <summary>
        /// The size arrives as a byte, the type the received header reports it in, and is boxed
        /// into the argument array.
        /// </summary>
        public void ConnectingToMinicapFailedHeaderSize(string serialNumber, byte size)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(eventId: new EventId(12, nameof(this.ConnectingToMinicapFailedHeaderSize)), message: "Failed to connect to minicap running on device '{0}' because of a header size mismatch. The header size received was {1}.", args: new object[] { serialNumber, size });
            }
        }

        public void ConnectingToMinicapFailedHeaderVersion(string serialNumber, byte version)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(eventId: new EventId(13, nameof(this.ConnectingToMinicapFailedHeaderVersion)), message: "Failed to connect to minicap running on device '{0}' because of a header version mismatch. The header version received was {1}.", args: new object[] { serialNumber, version });
            }
        }

        public void ConnectedToMinicap(string serialNumber, int pid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(14, nameof(this.ConnectedToMinicap)), message: "Successfully connected to minicap running on device '{0}'.", args: new object[] { serialNumber, pid });
            }
        }

        /// <summary>
        /// Called for every console line minicap prints, including the PID: and ERROR: lines the
        /// client parses, so this event can be frequent at Information level.
        /// </summary>
        public void MinicapConsoleOutputReceived(string serialNumber, string line)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(15, nameof(this.MinicapConsoleOutputReceived)), message: "Received minicap output on device '{0}': {1}.", args: new object[] { serialNumber, line });
            }
        }

        /// <summary>
        /// Written at Information level; after each failure reported here, the client reconnects
        /// unless its failure-rate check makes it give up.
        /// </summary>
        public void MinicapErrorOccurred(string serialNumber, string message)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(16, nameof(this.MinicapErrorOccurred)), message: "An error occurred while receiving minicap data on device '{0}': {1}", args: new object[] { serialNumber, message });
            }
        }

        /// <summary>
        /// Written when three failures are already on record and the latest of them came less than
        /// three seconds before the current one; the client then stops its read loop and records
        /// the error.
        /// </summary>
        public void MinicapErrorTreshouldExceeded(string serialNumber)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(eventId: new EventId(17, nameof(this.MinicapErrorTreshouldExceeded)), message: "Disconnected from minicap on device '{0}' because the maximum error rate was exceeded.", args: new object[] { serialNumber });
            }
        }

        /// <summary>
        /// Returns false while Logger is null, so every logging method does nothing rather than
        /// throwing until a logger is assigned.
        /// </summary>
        private bool IsEnabled(LogLevel level)
        {
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
