/*
 * Holds one process's statistics as plain settable properties with no validation; the only
 * behaviour is ToString, which prints the command followed by the PID in parentheses, so a Command
 * of sh with PID 42 gives "sh (42)".
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    using Dalrilor.iOS.Mach;

    public class ProcessActivity
    {
        public double CPUUsage { get; set; }

        public long UnixSyscalls { get; set; }

        public long Private { get; set; }

        public long VPrivate { get; set; }

        public long Faults { get; set; }

        public long TotalMicroSeconds { get; set; }

        public long MachSyscalls { get; set; }

        public long Ports { get; set; }

        public long MessagesReceived { get; set; }

        public long ContextSwitches { get; set; }

        public int PGID { get; set; }

        public int UID { get; set; }

        public int Threads { get; set; }

        public long TotalSeconds { get; set; }

        public long ResidentSize { get; set; }

        public long PageIns { get; set; }

        /// <summary>
        /// Typed with the CpuType enumeration from the Mach namespace.
        /// </summary>
        public CpuType Architecture { get; set; }

        public int PID { get; set; }

        public long VirtualSize { get; set; }

        public string Command { get; set; }

        public int PPID { get; set; }

        public long MessagesSent { get; set; }

        public long Shared { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            // A null Command interpolates as empty text, giving " (42)".
            return $"{this.Command} ({this.PID})";
        }
    }
}
