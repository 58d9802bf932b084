using System;

namespace Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface
{
    /// <summary>
    /// Provides additional information for the <see cref="XCTestManagerIDEInterfaceChannel.TestCaseFinished"/> event.
    /// </summary>
    public class TestCaseFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the test class name.
        /// </summary>
        public string? TestClass { get; set; }

        /// <summary>
        /// Gets or sets the method name.
        /// </summary>
        public string? Method { get; set; }

        /// <summary>
        /// Gets or sets the test status, for example <c>passed</c> or <c>failed</c>.
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// Gets or sets the duration of the test case.
        /// </summary>
        public TimeSpan Duration { get; set; }
    }
}
