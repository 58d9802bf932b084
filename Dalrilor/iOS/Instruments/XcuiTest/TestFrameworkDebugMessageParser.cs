/*
 * Turns one test-framework log line of the form "HH:mm:ss.fff process[pid:tid] text" into a
 * TestFrameworkDebugMessage. The date is today's local date combined with the logged time.
 */
using System;
using System.Text.RegularExpressions;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    public class TestFrameworkDebugMessageParser
    {
        public const string RegexString = "^(?<hour>\\d*):(?<minute>\\d*):(?<second>\\d*)\\.(?<millisecond>\\d*) (?<process>[\\w\\s-]*)\\[(?<processId>\\d*):(?<threadId>\\d*)\\] (?<message>.*)$";

        public static readonly Regex Regex = new Regex(RegexString, RegexOptions.Compiled | RegexOptions.Singleline);

        [return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull(nameof(message))]
        public static TestFrameworkDebugMessage? Parse(string? message)
        {
            if (message == null)
            {
                return null;
            }

            // Null input returns null. Text that does not match the pattern throws
            // ArgumentOutOfRangeException.
            if (!Regex.IsMatch(message))
            {
                throw new ArgumentOutOfRangeException(nameof(message));
            }

            var match = Regex.Match(message);

            return new TestFrameworkDebugMessage
            {
                Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(match.Groups["hour"].Value), int.Parse(match.Groups["minute"].Value), int.Parse(match.Groups["second"].Value), int.Parse(match.Groups["millisecond"].Value)),
                Message = match.Groups["message"].Value,
                Process = match.Groups["process"].Value,
                ProcessId = int.Parse(match.Groups["processId"].Value),
                ThreadId = int.Parse(match.Groups["threadId"].Value),
            };
        }
    }
}
