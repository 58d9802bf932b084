using SharpAdbClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Collects the output of the <c>settings list</c> command.
    /// </summary>
    public class SettingsReceiver : MultiLineReceiver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsReceiver"/> class.
        /// </summary>
        public SettingsReceiver()
            : base()
        {
            this.Settings = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets the registry settings.
        /// </summary>
        public Dictionary<string, object> Settings { get; }

        /// <summary>
        /// Parses the data received from the device.
        /// </summary>
        /// <param name="lines">The lines received from the device.</param>
        protected override void ProcessNewLines(IEnumerable<string> lines)
        {
            if (lines == null)
            {
                throw new ArgumentNullException(nameof(lines));
            }

            foreach (var line in lines)
            {
                // Splits on the first "=" only, so "a=b=c" gives key "a" and value "b=c". Lines
                // without "=" are skipped.
                var tokens = line.Split("=", 2, StringSplitOptions.None);

                if (tokens.Length < 2)
                {
                    continue;
                }

                // Dictionary.Add throws on a duplicate key, which ends this batch. Values are
                // stored as trimmed strings.
                this.Settings.Add(tokens[0].Trim(), tokens[1].Trim());
            }
        }
    }
}
