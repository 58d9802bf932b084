/*
 * Holds one chunk of a device process's output with its PID and timestamp; ToString formats them
 * as "pid timestamp output".
 */
using System;

namespace Dalrilor.iOS.Instruments.Channels.ProcessControl
{
    public class OutputReceivedEventArgs : EventArgs
    {
        public string Output { get; set; }

        public int ProcessId { get; set; }

        public double Timestamp { get; set; }

        public override string ToString()
        {
            return $"{this.ProcessId} {this.Timestamp} {this.Output}";
        }
    }
}
