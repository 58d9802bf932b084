using Microsoft.Extensions.Logging;
using System;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// Stores information about a XCTest status update.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the category of the log message.
        /// </summary>
        public XcuiTestStatusCategory Category { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message { get; set; }


        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        public LogLevel Level { get; set; }
    }
}
