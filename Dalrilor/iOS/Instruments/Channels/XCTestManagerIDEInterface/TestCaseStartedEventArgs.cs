using System;

namespace Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface
{
    /// <summary>
    /// Provides additional information for the <see cref="XCTestManagerIDEInterfaceChannel.TestCaseStarted"/> event.
    /// </summary>
    public class TestCaseStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the test class name.
        /// </summary>
        public string? TestClass { get; set; }

        /// <summary>
        /// Gets or sets the name of the test method.
        /// </summary>
        public string? Method { get; set; }

        /// <inheritdoc/>
        public override string ToString() => $"The test case {this.TestClass}.{this.Method} has started";
    }
}
