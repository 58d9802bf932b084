/*
 * Event data for a finished test case: its class, method, status text and how long it ran.
 */
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class TestCaseFinishedEventArgs : EventArgs
    {
        public string TestClass { get; set; }

        public string Method { get; set; }

        public string Status { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
