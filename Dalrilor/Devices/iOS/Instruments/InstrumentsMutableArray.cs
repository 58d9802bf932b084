using System.Collections.Generic;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Represents a mutable array conforming to the NS binary object plist specification.
    /// </summary>
    internal class InstrumentsMutableArray : InstrumentsArray
    {
        /// <summary>
        /// Lists NSMutableArray first, followed by the NSArray chain it extends.
        /// </summary>
        public override IEnumerable<string> ClassNames => new string[] { "NSMutableArray", "NSArray", "NSObject" };
    }
}
