/*
 * Event data carrying one parsed test framework debug message.
 */
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class TestFrameworkDebugMessageEventArgs : EventArgs
    {
        public TestFrameworkDebugMessage Message { get; set; }
    }
}
