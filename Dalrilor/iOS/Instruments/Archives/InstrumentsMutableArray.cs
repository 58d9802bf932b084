using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Represents an array which can be serialized and deserialized.
    /// </summary>
    public class InstrumentsMutableArray : InstrumentsArray
    {
        /// <inheritdoc/>
        public override IEnumerable<string> ClassNames => new string[]
        {
            "NSMutableArray",
            "NSArray",
            "NSObject",
        };
    }
}
