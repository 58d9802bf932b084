using Dalrilor.Devices.iOS.Instruments;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Channels.ApplicationListing;
using Dalrilor.iOS.Instruments.Channels.DeviceInfo;

namespace Dalrilor.iOS.Instruments.Tracing
{
    /// <summary>
    /// Represents a full trace captured from a device.
    /// </summary>
    public class Trace
    {
        /// <summary>
        /// Maps a process ID to its executable name. Pid 0 is filled in when capture starts and
        /// holds the kernel's name, or "kernel" if the device returns none.
        /// </summary>
        public Dictionary<int, string> ProcessNames { get; internal set; } = new Dictionary<int, string>();

        /// <summary>
        /// Maps each process attribute to its column position in a process row. Filled from the
        /// first measurement that lists attribute names; a second such measurement would throw on
        /// the duplicate key.
        /// </summary>
        public Dictionary<ProcessAttribute, int> ProcessAttributeIndices { get; internal set; } = new Dictionary<ProcessAttribute, int>();

        /// <summary>
        /// Maps each system attribute to its column position in the System array, for example
        /// PhysMemSize at index 3 means System[3] holds physical memory.
        /// </summary>
        public Dictionary<SystemAttribute, int> SystemAttributeIndices { get; internal set; } = new Dictionary<SystemAttribute, int>();

        /// <summary>
        /// Keys are user IDs seen in process rows. Values stay null until the names are resolved at
        /// the end of a capture.
        /// </summary>
        public Dictionary<int, string> UserIds { get; private set; } = new Dictionary<int, string>();

        /// <summary>
        /// Gets a collection of all Tap messages captured during the process.
        /// </summary>
        public Collection<SysmonTapMessage> TapMessages { get; private set; } = new Collection<SysmonTapMessage>();

        /// <summary>
        /// Gets a collection of <see cref="SystemMeasurement"/> messages captured during the process.
        /// </summary>
        public Collection<SystemMeasurement> SystemMeasurements { get; private set; } = new Collection<SystemMeasurement>();

        /// <summary>
        /// Gets a collection of <see cref="ProcessMeasurement"/> messages captured during the process.
        /// </summary>
        public Collection<ProcessMeasurement> ProcessMeasurements { get; private set; } = new Collection<ProcessMeasurement>();

        /// <summary>
        /// Gets or sets the start time for this trace.
        /// </summary>
        public MachTime StartTime { get; set; }

        /// <summary>
        /// Gets a CSV representation of the collected performance samples.
        /// </summary>
        public string DumpCpuTrace()
        {
            // The first sample is paired with itself, so every row's elapsed time is measured from
            // the first sample's start.
            SystemMeasurement previousSample = null;
            var dump = new StringBuilder();
            foreach (var sample in this.SystemMeasurements)
            {
                if (previousSample == null) { previousSample = sample; }

                // Elapsed time runs from the first sample's start to this sample's end, converted
                // using the trace's mach timebase, so the first row reads that sample's own
                // duration.
                var diff = this.StartTime.ToTimeSpan(previousSample.StartMachAbsTime, sample.EndMachAbsTime);
                // Writes one CSV row: seconds, total CPU load, physical memory size. Throws
                // KeyNotFoundException if PhysMemSize was never reported in the attribute list.
                dump.AppendLine($"{diff.TotalSeconds},{sample.SystemCPUUsage.CPU_TotalLoad},{sample.System[this.SystemAttributeIndices[SystemAttribute.PhysMemSize]]}");
            }

            return dump.ToString();
        }
    }
}
