/*
 * Event data for a finished test suite: when it ended, how many tests ran, were skipped, failed or
 * failed unexpectedly, and the test and total durations.
 */
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class TestSuiteFinishedEventArgs : EventArgs
    {
        public string TestSuite { get; set; }

        public DateTimeOffset Time { get; set; }

        public int RunCount { get; set; }

        public int SkipCount { get; set; }

        public int FailureCount { get; set; }

        public int UnexpectedFailureCount { get; set; }

        public TimeSpan TestDuration { get; set; }

        public TimeSpan TotalDuration { get; set; }
    }
}
