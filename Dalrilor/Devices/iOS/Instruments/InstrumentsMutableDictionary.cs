/*
 * An empty string-keyed dictionary that reports its class chain as NSMutableDictionary,
 * NSDictionary, NSObject, most specific first.
 */
using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.Instruments
{
    internal class InstrumentsMutableDictionary : Dictionary<string, object>, IClassInformation
    {
        /// <summary>
        /// Gets the NS class names.
        /// </summary>
        public IEnumerable<string> ClassNames => new string[] { "NSMutableDictionary", "NSDictionary", "NSObject" };
    }
}
