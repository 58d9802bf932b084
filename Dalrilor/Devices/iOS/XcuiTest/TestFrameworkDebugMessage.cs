/*
 * One parsed test framework debug line; ToString rebuilds it as 24-hour time with milliseconds,
 * process name, bracketed process and thread ids and text, such as 14:02:07.123 Runner[42:7]
 * hello.
 */
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class TestFrameworkDebugMessage
    {
        public DateTime Date { get; set; }

        public string Process { get; set; }

        public int ProcessId { get; set; }

        public int ThreadId { get; set; }

        public string Message { get; set; }

        public override string ToString()
        {
            return string.Format("{0:HH}:{0:mm}:{0:ss}.{0:fff} {1}[{2}:{3}] {4}", this.Date, this.Process, this.ProcessId,
                this.ThreadId, this.Message);
        }
    }
}
