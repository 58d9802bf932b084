using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Represents an array which can be serialized and deserialized.
    /// </summary>
    public class InstrumentsArray : Collection<object>, IClassInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsArray"/> class.
        /// </summary>
        public InstrumentsArray()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsArray"/> class.
        /// </summary>
        /// <param name="values">An array of values.</param>
        public InstrumentsArray(IEnumerable values)
        {
            // A null sequence gives an empty array instead of throwing.
            if (values != null)
            {
                foreach (var item in values)
                {
                    this.Add(item);
                }
            }
        }

        /// <inheritdoc/>
        public virtual IEnumerable<string> ClassNames => new string[]
        {
            "NSArray",
            "NSObject",
        };
    }
}
