using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Represents a dictionary which can be serialized and deserialized.
    /// </summary>
    public class InstrumentsMutableDictionary : Dictionary<string, object>, IClassInformation
    {
        /// <inheritdoc/>
        public IEnumerable<string> ClassNames => new string[]
        {
            "NSMutableDictionary",
            "NSDictionary",
            "NSObject",
        };
    }
}
