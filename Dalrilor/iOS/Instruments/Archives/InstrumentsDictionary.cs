using System;
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Represents a dictionary which can be serialized and deserialized.
    /// </summary>
    public class InstrumentsDictionary : Dictionary<string, object>, IClassInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsDictionary"/> class.
        /// </summary>
        public InstrumentsDictionary()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsDictionary"/> class.
        /// </summary>
        /// <param name="inner">An existing dictionary to base the new dictionary on.</param>
        public InstrumentsDictionary(Dictionary<string, object> inner)
            : base()
        {
            // Unlike InstrumentsArray, a null source throws here.
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            foreach (var kvp in inner)
            {
                // Add throws on a duplicate key, but a source dictionary cannot contain one.
                this.Add(kvp.Key, kvp.Value);
            }
        }

        /// <inheritdoc/>
        public IEnumerable<string> ClassNames => new string[]
        {
            "NSDictionary",
            "NSObject",
        };
    }
}
