/*
 * Models a URL as a dictionary with two entries: NS.base holds another InstrumentsUrl or null, and
 * NS.relative holds the path string. It reports the class chain NSURL then NSObject.
 */
using System.Collections.Generic;
using Dalrilor.iOS.Instruments.Archives;

namespace Dalrilor.Devices.iOS.Instruments
{
    internal class InstrumentsUrl : Dictionary<string, object>, IClassInformation
    {
        public InstrumentsUrl(InstrumentsUrl @base, string relative)
        {
            // Both keys are added up front so the getters below always find them; a null base is
            // stored as a null value.
            this.Add("NS.base", @base);
            this.Add("NS.relative", relative);
        }

        public InstrumentsUrl Base
        {
            get
            {
                return (InstrumentsUrl)this["NS.base"];
            }

            set
            {
                this["NS.base"] = value;
            }
        }

        /// <summary>
        /// Gets the relative path to the file.
        /// </summary>
        public string Relative
        {
            get
            {
                return (string)this["NS.relative"];
            }

            set
            {
                this["NS.relative"] = value;
            }
        }

        /// <summary>
        /// Gets the NS class names.
        /// </summary>
        public IEnumerable<string> ClassNames => new string[] { "NSURL", "NSObject" };
    }
}
