/*
 * Wraps a string as a one-entry dictionary under the key NS.string, and reports the class chain
 * NSMutableString, NSString, NSObject.
 */
using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.Instruments
{
    internal class InstrumentsMutableString : Dictionary<string, object>, IClassInformation, IDirectSerialization
    {
        public InstrumentsMutableString(string value)
        {
            this.Add("NS.string", value);
        }

        public string Value
        {
            get
            {
                // This throws KeyNotFoundException if the NS.string entry has been removed, and
                // ToString returns this same value.
                return (string)this["NS.string"];
            }

            set
            {
                this["NS.string"] = value;
            }
        }

        public IEnumerable<string> ClassNames => new string[] { "NSMutableString", "NSString", "NSObject" };

        public override string ToString()
        {
            return this.Value;
        }
    }
}
