/*
 * Event data carrying one debug message, which ToString returns as is.
 */
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class DebugMessageEventArgs : EventArgs
    {
        public string Message { get; set; }

        public override string ToString()
        {
            return this.Message;
        }
    }
}
