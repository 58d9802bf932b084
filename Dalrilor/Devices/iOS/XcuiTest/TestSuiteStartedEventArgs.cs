/*
 * Event data naming a started test suite and its start timestamp; ToString puts the name in a
 * sentence.
 */
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class TestSuiteStartedEventArgs : EventArgs
    {
        public override string ToString()
        {
            return "The test suite " + this.TestSuite + " has started";
        }

        public string TestSuite { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
