using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Represents an array conforming to the NS binary object plist specification.
    /// </summary>
    internal class InstrumentsArray : Collection<object>, IClassInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsArray"/> class.
        /// </summary>
        public InstrumentsArray()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsArray"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        public InstrumentsArray(IEnumerable values)
        {
            // A null sequence gives an empty array instead of throwing.
            if (values != null)
            {
                foreach (object value in values)
                {
                    this.Add(value);
                }
            }
        }

        /// <summary>
        /// Gets the NS class names.
        /// </summary>
        public virtual IEnumerable<string> ClassNames => new string[] { "NSArray", "NSObject" };
    }
}
