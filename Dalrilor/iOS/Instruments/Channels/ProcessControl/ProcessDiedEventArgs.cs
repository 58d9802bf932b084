/*
 * Reports that a device process has ended; ExitCode and Signal are nullable.
 */
using System;

namespace Dalrilor.iOS.Instruments.Channels.ProcessControl
{
    public class ProcessDiedEventArgs : EventArgs
    {
        public int ProcessId { get; set; }

        public int? ExitCode { get; set; }

        public int? Signal { get; set; }
    }
}
