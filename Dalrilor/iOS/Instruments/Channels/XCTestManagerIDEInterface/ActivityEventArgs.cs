using Dalrilor.iOS.Instruments.XcuiTest;
using System;

namespace Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface
{
    /// <summary>
    /// Provides additional information for the <see cref="XCTestManagerIDEInterfaceChannel.ActivityFinished"/> and
    /// <see cref="XCTestManagerIDEInterfaceChannel.ActivityStarting"/> events.
    /// </summary>
    public class ActivityEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the test case.
        /// </summary>
        public string? TestCase { get; set; }

        /// <summary>
        /// Gets or sets the test method.
        /// </summary>
        public string? Method { get; set; }

        /// <summary>
        /// Gets or sets the current activity.
        /// </summary>
        public Activity? Activity { get; set; }

        /// <inheritdoc/>
        public override string ToString() => $"{this.TestCase} {this.Method} {this.Activity?.Title}";
    }
}
