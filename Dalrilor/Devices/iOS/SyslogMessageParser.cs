using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Parses syslog messages send by an iOS device.
    /// </summary>
    public static class SyslogMessageParser
    {
        /// <summary>
        /// Each optional part of a line is its own group, so a missing category or application
        /// block leaves that group empty instead of failing the match.
        /// </summary>
        private const string SyslogMessageRegexString =
                    "^(?<Month>[A-Za-z]{3})[ ]{1,2}(?<Day>[0-9]{0,2}) " + // Jun  3  or Feb 12
                    "(?<Hour>[0-9]{0,2}):(?<Minutes>[0-9]{0,2}):(?<Seconds>[0-9]{0,2}) " + // 10:33:59
                    "(?<DeviceName>[\\.a-zA-Z0-9_-]*) " + // iPhone
                    "(?<ProcessName>[\\.a-zA-Z0-9_-]*)" + // Tests-Runner
                    "(\\((?<Category>[a-zA-Z0-9_-]*)\\))?" + // (BookmarkDataManager)
                    "\\[(?<ProcessId>[0-9]*)\\] " + // [1771] or [465]
                    /* Applications are optional*/
                    "(\\((?<ApplicationType>[a-zA-Z]*):" + // (UIKitApplication:
                    "(?<ApplicationName>[\\.a-zA-Z0-9_-]*)" + // SafariViewService
                    "\\[(?<ApplicationDetails1>0x[0-9a-f]*)\\]" + // [0x86f9596ecc8b3fdd]
                    "\\[(?<ApplicationDetails2>[0-9]*)\\]\\) )?" + // [380])
                    "\\<(?<MessageLevel>[a-zA-Z]*)\\>: " + // <Notice>:
                    "(?<Message>(.|\\r|\\n)*)$"; // The message text
        

        private static readonly Regex SyslogMessageRegex = new Regex(SyslogMessageRegexString, RegexOptions.None);

        /// <summary>
        /// Parses a syslog message.
        /// </summary>
        /// <param name="message">
        /// The syslog message to parse.
        /// </param>
        /// <returns>
        /// A <see cref="SyslogMessage"/> representing the message.
        /// </returns>
        public static SyslogMessage Parse(string message)
        {
            // A line that doesn't match produces a message with only Message set; every other
            // field keeps its default.
            Match match = SyslogMessageRegex.Match(message);

            if (!match.Success)
            {
                // This might not be a heartbeat message; so let's
                // not fail
                return new SyslogMessage()
                {
                    Message = message
                };
            }

            // Past this point all the numeric groups are known to exist, but Day or Hour can still
            // be empty because they allow zero digits, and then int.Parse throws.
            string month = match.Groups["Month"].Value;
            string day = match.Groups["Day"].Value;
            string hour = match.Groups["Hour"].Value;
            string minutes = match.Groups["Minutes"].Value;
            string seconds = match.Groups["Seconds"].Value;

            string deviceName = match.Groups["DeviceName"].Value;
            string processName = match.Groups["ProcessName"].Value;
            string processId = match.Groups["ProcessId"].Value;

            string messageLevel = match.Groups["MessageLevel"].Value;
            string msg = match.Groups["Message"].Value;

            string applicationType = match.Groups["ApplicationType"].Value;
            string applicationName = match.Groups["ApplicationName"].Value;
            string applicationDetails1 = match.Groups["ApplicationDetails1"].Value;
            string applicationDetails2 = match.Groups["ApplicationDetails2"].Value;
            // An optional group that doesn't match returns an empty string, not null, so Category
            // is "" when the line has no bracketed category.
            string category = match.Groups["Category"]?.Value;

            string[] lines = msg.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Only the continuation lines lose one leading tab. The first line is left as it is,
            // and the lines are joined again with the platform newline, so "a\n\tb" becomes "a" +
            // NewLine + "b".
            if (lines.Length > 1)
            {
                // If the message is a multiline message, the parser tends to insert weird
                // tab (\t) characters to the beginning of each line. Let's remove those.
                for (int idx = 1; idx < lines.Length; idx++)
                {
                    if (lines.Length != 0 && lines[idx].Length > 0 && lines[idx][0] == '\t')
                    {
                        lines[idx] = lines[idx].Substring(1);
                    }
                }

                msg = string.Join(Environment.NewLine, lines);
            }

            int monthInt = System.DateTime.ParseExact(month, "MMM", CultureInfo.InvariantCulture).Month;
            int dayInt = int.Parse(day);
            int hourInt = int.Parse(hour);
            int minutesInt = int.Parse(minutes);
            int secondsInt = int.Parse(seconds);

            // The syslog line carries no year, so the current year is used. A line from late
            // December that is parsed in January gets the wrong year.
            DateTime date = new DateTime(System.DateTime.Now.Year, monthInt, dayInt, hourInt, minutesInt, secondsInt);

            int processIdInt = int.Parse(processId);

            int applicationDetails1Int = 0;

            // The regex only lets lowercase hex follow "0x". A value with more than 8 hex digits,
            // such as 0x86f9596ecc8b3fdd, keeps only its low 32 bits.
            if (!string.IsNullOrWhiteSpace(applicationDetails1) && applicationDetails1.StartsWith("0x"))
            {
                applicationDetails1Int = unchecked((int)ulong.Parse(applicationDetails1.Substring(2), NumberStyles.AllowHexSpecifier));
            }

            int applicationDetails2Int = 0;

            if (!string.IsNullOrWhiteSpace(applicationDetails2))
            {
                applicationDetails2Int = int.Parse(applicationDetails2);
            }

            // The level text has to match a SyslogMessageLevel member name exactly, including
            // case, or Enum.Parse throws.
            SyslogMessageLevel messageLevelEnumValue = (SyslogMessageLevel)Enum.Parse(typeof(SyslogMessageLevel), messageLevel);
            return new SyslogMessage()
            {
                DeviceName = deviceName,
                Level = messageLevelEnumValue,
                Message = msg,
                ProcessId = processIdInt,
                ProcessName = processName,
                Time = date,
                ApplicationType = applicationType,
                ApplicationName = applicationName,
                ApplicationDetails1 = applicationDetails1Int,
                ApplicationDetails2 = applicationDetails2Int,
                Category = category
            };
        }
    }
}
