/*
 * Event data wrapping an NSError; the constructor throws ArgumentNullException for null, though
 * the public setter accepts any value later.
 */
using Dalrilor.Devices.iOS.Instruments;
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class NSErrorEventArgs : EventArgs
    {
        public NSErrorEventArgs(NSError error)
        {
            Error = error ?? throw new ArgumentNullException(nameof(error));
        }

        public NSError Error { get; set; }
    }
}
