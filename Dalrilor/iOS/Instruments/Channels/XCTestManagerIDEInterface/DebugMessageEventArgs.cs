using System;

namespace Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface
{
    /// <summary>
    /// An event that provided additional information for the <see cref="XCTestManagerIDEInterfaceChannel.DebugMessageReceived"/> event.
    /// </summary>
    public class DebugMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the debug message that was received.
        /// </summary>
        public string? Message { get; set; }

        /// <inheritdoc/>
        public override string ToString() => this.Message!;
    }
}
