using System;
using System.Diagnostics.CodeAnalysis;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Represents a iOS crash report.
    /// </summary>
    internal class CrashReport
    {
        /// <summary>
        /// Gets or sets the path of the crash report on the file system of the device.
        /// </summary>
        public string DevicePath { get; set; }

        /// <summary>
        /// Gets or sets the name of the binary which crashed.
        /// </summary>
        public string BinaryName { get; set; }

        /// <summary>
        /// Gets or sets the time at which the crash occurred.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
