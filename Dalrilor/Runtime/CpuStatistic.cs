namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents cpu measurements.
    /// </summary>
    public class CpuStatistic
    {
        /// <summary>
        /// Gets or sets how much the CPU is loaded running processes with a
        /// positive nice number, measured in jiffies.
        /// </summary>
        public double CpuNiceLoad { get; set; }

        /// <summary>
        /// Gets or sets how much the CPU is loaded running the kernel,
        /// measured in jiffies.
        /// </summary>
        public double CpuSystemLoad { get; set; }

        /// <summary>
        /// Gets or sets how much the CPU is loaded computing both user space processes and the kernel,
        /// measured in jiffies.
        /// </summary>
        public double CpuTotalLoad { get; set; }

        /// <summary>
        /// Gets or sets how much the CPU is loaded running user processes,
        /// measured in jiffies.
        /// </summary>
        public double CpuUserLoad { get; set; }
    }
}
