/*
 * Event data for one received syslog text, together with a continuation flag; the constructor sets
 * both values and neither can change afterwards.
 */
using System;

namespace Dalrilor.Devices.iOS
{
    public class SyslogMessageEventArgs : EventArgs
    {
        public SyslogMessageEventArgs(string message, bool isContinuation)
        {
            this.Message = message;
            this.IsContinuation = isContinuation;
        }

        public bool IsContinuation { get; private set; }

        /// <summary>
        /// Gets the syslog message received.
        /// </summary>
        public string Message { get; private set; }
    }
}
