/*
 * One parsed test-framework log line: time of day, process name, process and thread ids, and text.
 * ToString lays these out again in the logged line's form.
 */
using System;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    public class TestFrameworkDebugMessage
    {
        public DateTime Date { get; set; }

        public string Process { get; set; }

        public int ProcessId { get; set; }

        public int ThreadId { get; set; }

        public string Message { get; set; }

        public override string ToString() => $"{Date:HH}:{Date:mm}:{Date:ss}.{Date:fff} {Process}[{ProcessId}:{ThreadId}] {Message}";
    }
}
