/*
 * Event data for a status message, tagged with an XcuiTest category and a logging severity level.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class StatusEventArgs : EventArgs
    {
        public XcuiTestStatusCategory Category { get; set; }

        public string Message { get; set; }

        public LogLevel Level { get; set; }
    }
}
