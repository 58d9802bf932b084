using Dalrilor.iOS.Instruments.Archives;
using System;

namespace Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface
{
    /// <summary>
    /// Provides additional information for the <see cref="XCTestManagerIDEInterfaceChannel.UITestingInitializationFailed"/>
    /// event.
    /// </summary>
    public class NSErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NSErrorEventArgs"/> class.
        /// </summary>
        /// <param name="error">
        /// The error that is being reported.
        /// </param>
        public NSErrorEventArgs(NSError error)
        {
            // Throws at construction, so Error is non-null right after construction; the public
            // setter still allows it to be replaced later.
            this.Error = error ?? throw new ArgumentNullException(nameof(error));
        }

        /// <summary>
        /// Gets or sets the error that is being reported.
        /// </summary>
        public NSError Error { get; set; }
    }
}
