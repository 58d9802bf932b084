using System;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// Event payload that carries one parsed test framework debug line.
    /// </summary>
    public class TestFrameworkDebugMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the message that was logged.
        /// </summary>
        public TestFrameworkDebugMessage? Message { get; set; }
    }
}
