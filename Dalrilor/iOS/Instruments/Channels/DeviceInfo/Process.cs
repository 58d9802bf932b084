using System;
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Channels.DeviceInfo
{
    /// <summary>
    /// Represents a running process on the iOS device.
    /// </summary>
    public class Process
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Process"/> class.
        /// </summary>
        /// <param name="dictionary">A dictionary that contains the properties of a process.</param>
        public Process(Dictionary<string, object> dictionary)
        {
            // Null is rejected early, but the keys themselves are only read lazily by the
            // properties.
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            this.Dictionary = dictionary;
        }

        /// <summary>
        /// Gets the dictionary that contains the attributes of the process.
        /// </summary>
        public Dictionary<string, object> Dictionary { get; private set; }

        /// <summary>
        /// Gets the name of the process.
        /// </summary>
        public string Name => (string)this.Dictionary["name"];

        public bool IsApplication => (bool)this.Dictionary["isApplication"];

        /// <summary>
        /// GetRunningProcesses keys its dictionary on this, so each entry must hold a boxed int
        /// pid.
        /// </summary>
        public int Pid => (int)this.Dictionary["pid"];

        /// <summary>
        /// Throws KeyNotFoundException when the entry has no realAppName.
        /// </summary>
        public string RealAppName => (string)this.Dictionary["realAppName"];

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
