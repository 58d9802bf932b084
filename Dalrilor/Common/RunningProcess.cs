namespace Dalrilor.Common
{
    /// <summary>
    /// A process running on a device.
    /// </summary>
    public class RunningProcess
    {
        /// <summary>
        /// Gets or sets the process id.
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// Gets or sets the name of the process.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the command line the process was started with.
        /// </summary>
        public string CommandLine { get; set; }
    }
}
