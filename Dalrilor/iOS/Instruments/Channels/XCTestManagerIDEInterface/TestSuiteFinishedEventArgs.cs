using System;

namespace Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface
{
    /// <summary>
    /// Provides additional information for the <see cref="XCTestManagerIDEInterfaceChannel.TestSuiteFinished"/> event.
    /// </summary>
    public class TestSuiteFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the name of the test suite that started.
        /// </summary>
        public string? TestSuite { get; set; }

        /// <summary>
        /// Gets or sets the time when the test suite ended.
        /// </summary>
        public DateTimeOffset Time { get; set; }

        /// <summary>
        /// Gets or sets the number of tests that were run.
        /// </summary>
        public int RunCount { get; set; }

        /// <summary>
        /// Gets or sets the number of tests that were skipped.
        /// </summary>
        public int SkipCount { get; set; }

        /// <summary>
        /// Gets or sets the number of failed tests.
        /// </summary>
        public int FailureCount { get; set; }

        /// <summary>
        /// Gets or sets the number of failures that were not expected.
        /// </summary>
        public int UnexpectedFailureCount { get; set; }

        /// <summary>
        /// Gets or sets the time spent running the tests.
        /// </summary>
        public TimeSpan TestDuration { get; set; }

        /// <summary>
        /// Gets or sets the total time spent executing the tests.
        /// </summary>
        public TimeSpan TotalDuration { get; set; }
    }
}
