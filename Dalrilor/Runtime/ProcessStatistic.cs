using System.Collections.Generic;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Information about a running process on a remote device.
    /// </summary>
    public class ProcessStatistic
    {
        /// <summary>
        /// Gets or sets the name of the process.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the PID of the running process.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets an dictionary that can contain other, custom properties for the current process.
        /// </summary>
        public Dictionary<string, object> Properties { get; set; }
    }
}
