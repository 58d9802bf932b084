/*
 * Carries one decoded activity sample. ActivityLogClient.CaptureTrace maps each intermediate
 * result into this type with Mapper.MapToType, looks up names for PIDs it hasn't seen yet, and
 * then hands the object to the caller's callback.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    public class ActivityMeasurement
    {
        public double CPUNiceLoad { get; set; }

        public long NetBytesIn { get; set; }

        public long DiskBytesWritten { get; set; }

        public long VMPageInBytes { get; set; }

        public int TotalThreads { get; set; }

        public long TotalVMSize { get; set; }

        public long PhysicalMemoryActive { get; set; }

        public long DiskWriteOpsPerSecond { get; set; }

        public long DiskWriteOps { get; set; }

        public long NetBytesInPerSecond { get; set; }

        public long PhysicalMemoryUsed { get; set; }

        public long DiskReadOpsPerSecond { get; set; }

        public long DiskBytesReadPerSecond { get; set; }

        public long NetBytesOut { get; set; }

        public long PhysicalMemoryFree { get; set; }

        public double CPUUserLoad { get; set; }

        /// <summary>
        /// The interactive CaptureTrace copies this one value into both StartMachAbsTime and
        /// EndMachAbsTime, so each system measurement spans a single instant.
        /// </summary>
        public long XRActivityClientMachAbsoluteTime { get; set; }

        public long DiskBytesWrittenPerSecond { get; set; }

        public long NetPacketsOut { get; set; }

        public long DiskBytesRead { get; set; }

        public long PhysicalMemoryWired { get; set; }

        public long NetPacketsIn { get; set; }

        public int TotalProcesses { get; set; }

        /// <summary>
        /// When this is null, the interactive CaptureTrace emits no system measurement for the
        /// sample; otherwise its Count sets both CPUCount and EnabledCPUs.
        /// </summary>
        public System.Collections.ObjectModel.Collection<CPULoad> IndividualCPULoad { get; set; }

        public double CPUTotalLoad { get; set; }

        /// <summary>
        /// Null when the sample has no process list; CaptureTrace then looks up no names and emits
        /// no process measurement.
        /// </summary>
        public System.Collections.ObjectModel.Collection<ProcessActivity> Processes { get; set; }

        public long PhysicalMemoryInactive { get; set; }

        public long NetPacketsOutPerSecond { get; set; }

        public long VMSwapUsed { get; set; }

        public long DiskReadOps { get; set; }

        public long NetBytesOutPerSecond { get; set; }

        public double CPUSystemLoad { get; set; }

        public long NetPacketsInPerSecond { get; set; }

        public long VMPageOutBytes { get; set; }
    }
}
