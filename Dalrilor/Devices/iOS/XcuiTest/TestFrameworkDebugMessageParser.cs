/*
 * Turns a test framework debug line of the form time, process name, bracketed process and thread
 * ids, then text, into a TestFrameworkDebugMessage.
 */
using System;
using System.Text.RegularExpressions;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    internal class TestFrameworkDebugMessageParser
    {
        /// <summary>
        /// Singleline lets the message group run across line breaks, so a multi-line message is
        /// kept whole.
        /// </summary>
        public static readonly Regex Regex =
            new Regex(
                @"^(?<hour>\d*):(?<minute>\d*):(?<second>\d*)\.(?<millisecond>\d*) (?<process>[\w\s-]*)\[(?<processId>\d*):(?<threadId>\d*)\] (?<message>.*)$",
                RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// Holds the same pattern text as the compiled Regex above, so the two must be changed
        /// together.
        /// </summary>
        public const string RegexString =
            @"^(?<hour>\d*):(?<minute>\d*):(?<second>\d*)\.(?<millisecond>\d*) (?<process>[\w\s-]*)\[(?<processId>\d*):(?<threadId>\d*)\] (?<message>.*)$";

        public static TestFrameworkDebugMessage Parse(string message)
        {
            if (message == null)
            {
                return null;
            }

            // Unlike null input, which returns null, a line that does not match throws
            // ArgumentOutOfRangeException.
            if (!Regex.IsMatch(message))
            {
                throw new ArgumentOutOfRangeException(nameof(message));
            }

            Match match = Regex.Match(message);

            TestFrameworkDebugMessage result = new TestFrameworkDebugMessage();

            // The date is today's local date with the parsed time; a digit group may match empty,
            // which makes int.Parse throw FormatException, and an out-of-range part such as 60
            // seconds makes DateTime throw.
            result.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                int.Parse(match.Groups["hour"].Value), int.Parse(match.Groups["minute"].Value),
                int.Parse(match.Groups["second"].Value), int.Parse(match.Groups["millisecond"].Value));
            result.Message = match.Groups["message"].Value;
            result.Process = match.Groups["process"].Value;
            result.ProcessId = int.Parse(match.Groups["processId"].Value);
            result.ThreadId = int.Parse(match.Groups["threadId"].Value);

            return result;
        }
    }
}
