using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides information about the CPU, memory and network usage of
    /// a device.
    /// </summary>
    public class DeviceStatistic
    {
        /// <summary>
        /// Gets or sets the date on which the statistics were recorded.
        /// </summary>
        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// Gets or sets the percentage of the <see cref="IDevice" /> CPU which is used.
        /// Values range from <c>0.0</c> (0% CPU usage) to <c>1.0</c> (100% CPU usage,
        /// <see cref="IDevice" /> stuttering, application slowness).
        /// </summary>
        public double? CpuUsage { get; set; }

        /// <summary>
        /// Gets or sets the amount of memory on the device which is used.
        /// </summary>
        public long? MemoryUsage { get; set; }

        /// <summary>
        /// Gets the usage of each of the device processores.
        /// </summary>
        public IList<CpuStatistic> PerCpuUsage { get; set; }

        /// <summary>
        /// Gets the number of CPUs on the <see cref="IDevice"/>.
        /// </summary>
        public int CPUCount { get; set; }

        /// <summary>
        /// Gets information about the main hardware properties of the <see cref="IDevice" />.
        /// </summary>
        public Dictionary<string, object> SystemProperties { get; set; }

        /// <summary>
        /// Gets the number of CPUs which the system is using.
        /// </summary>
        public int EnabledCPUs { get; set; }

        /// <summary>
        /// Gets statistics about the system usage of the CPU. This is the percentage of time that
        /// the CPU spent in kernel mode.
        /// </summary>
        public CpuStatistic SystemCPUUsage { get; set; }

        /// <summary>
        /// Gets the list of processes which are currently running. 
        /// </summary>
        public List<ProcessStatistic> Processes { get; set; }

        /// <summary>
        /// Gets the process ids of the processes that finished.
        /// </summary>
        public Collection<int> DeadProcesses { get; set; }
    }
}
