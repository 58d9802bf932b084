using System;

namespace Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface
{
    /// <summary>
    /// Provides additional information for the <see cref="XCTestManagerIDEInterfaceChannel.TestSuiteStarted"/> event.
    /// </summary>
    public class TestSuiteStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the name of the test suite that started.
        /// </summary>
        public string? TestSuite { get; set; }

        /// <summary>
        /// Gets or sets the timestamp when the test suite started.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <inheritdoc/>
        public override string ToString() => "The test suite " + this.TestSuite + " has started";
    }
}
