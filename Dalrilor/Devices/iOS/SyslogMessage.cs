/*
 * Holds one parsed syslog entry and formats it back into a single syslog-style line. A static
 * culture gives fixed month names and formatting, and ToString picks a longer layout when
 * application details are set.
 */
using Dalrilor.Common;

using System;
using System.Globalization;
using System.Linq;

namespace Dalrilor.Devices.iOS {

    public class SyslogMessage
    {
        /// <summary>
        /// This is a writable copy of the invariant culture, because CultureInfo.InvariantCulture
        /// itself is read-only and its month name arrays could not be replaced.
        /// </summary>
        private static readonly CultureInfo SyslogCulture;

        static SyslogMessage()
        {
            // The date formatting of syslog_relay is not human readable, i.e. it's not like 
            // "Oct 4 10:11:12", instead it is something like "OCTOBER 4 10:11:12". Let's fix that.
            SyslogCulture = new CultureInfo(CultureInfo.InvariantCulture.Name);

            // Both the plain and the genitive full month names are rewritten with ToPascalCase,
            // because .NET picks the genitive forms for some day-and-month patterns.
            SyslogCulture.DateTimeFormat.MonthNames = SyslogCulture.DateTimeFormat.MonthNames.Select(m => m.ToPascalCase()).ToArray();
            SyslogCulture.DateTimeFormat.MonthGenitiveNames = SyslogCulture.DateTimeFormat.MonthGenitiveNames.Select(m => m.ToPascalCase()).ToArray();
        }

        public SyslogMessage()
        {
            // Level starts as Unknown so that a message whose level was never set still prints a
            // value inside the angle brackets.
            this.Level = SyslogMessageLevel.Unknown;
        }

        public DateTime Time { get; set; }

        public string DeviceName { get; set; }

        public string ProcessName { get; set; }

        public string Category { get; set; }

        public int ProcessId { get; set; }

        public SyslogMessageLevel Level { get; set; }

        public string Message { get; set; }

        public string ApplicationType { get; set; }

        public string ApplicationName { get; set; }

        public int ApplicationDetails1 { get; set; }

        public int ApplicationDetails2 { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // With no ApplicationType, the short layout is used, and the four application fields
            // are left out of the line.
            if (this.ApplicationType == null)
            {
                return string.Format(SyslogCulture, "{0:MMM dd HH:mm:ss} {1} {2}[{3}] <{4}>: {5}", this.Time, this.DeviceName, this.ProcessName, this.ProcessId, this.Level, this.Message);
            }

            // ApplicationDetails1 is printed in lowercase hex after a literal "0x", so 255 appears
            // as "[0xff]".
            return string.Format(SyslogCulture, "{0:MMM dd HH:mm:ss} {1} {2}[{3}] ({6}:{7}[0x{8:x}][{9}]) <{4}>: {5}", this.Time, this.DeviceName, this.ProcessName, this.ProcessId, this.Level, this.Message, this.ApplicationType, this.ApplicationName, this.ApplicationDetails1, this.ApplicationDetails2);
        }
    }
}
