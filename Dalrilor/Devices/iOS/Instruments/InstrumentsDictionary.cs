/*
 * A string-keyed dictionary that reports its class chain as NSDictionary then NSObject; it can
 * start empty or as a copy of another dictionary.
 */
using System;
using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.Instruments
{
    internal class InstrumentsDictionary : Dictionary<string, object>, IClassInformation
    {
        public InstrumentsDictionary()
        {
        }

        public InstrumentsDictionary(Dictionary<string, object> inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            // Entries are copied with Add, so the copy uses the default key comparer rather than
            // the source's.
            foreach (var kvp in inner)
            {
                this.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Gets the NS class names.
        /// </summary>
        public IEnumerable<string> ClassNames => new string[] { "NSDictionary", "NSObject" };
    }
}
