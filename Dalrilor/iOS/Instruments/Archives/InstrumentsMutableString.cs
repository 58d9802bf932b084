using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Represents an instance of the <c>NSMutableString</c> class.
    /// </summary>
    public class InstrumentsMutableString : Dictionary<string, object>, IClassInformation, IDirectSerialization
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsMutableString"/> class.
        /// </summary>
        /// <param name="value">The value of the string.</param>
        public InstrumentsMutableString(string value)
        {
            // The text is stored under the NS.string key, so it is written as a field of the
            // archived object.
            this.Add("NS.string", value);
        }

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        public string Value
        {
            get
            {
                // Throws InvalidCastException if NS.string was replaced with a value that is not a
                // string.
                return (string)this["NS.string"];
            }

            set
            {
                this["NS.string"] = value;
            }
        }

        /// <inheritdoc/>
        public IEnumerable<string> ClassNames => new string[]
        {
            "NSMutableString",
            "NSString",
            "NSObject",
        };

        /// <inheritdoc/>
        public override string ToString() => this.Value;
    }
}
