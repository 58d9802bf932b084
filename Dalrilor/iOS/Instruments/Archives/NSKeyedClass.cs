using Claunia.PropertyList;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Represents the class information of an object stored in a keyed archive.
    /// </summary>
    public class NSKeyedClass : NSKeyedValue
    {
        /// <summary>
        /// Wraps a "$classes"/"$classname" entry; reading either property throws if that key is
        /// missing or has another type.
        /// </summary>
        public NSKeyedClass(NSObject inner, NSKeyedUnarchiver archive)
            : base(inner, archive)
        {
        }

        /// <summary>
        /// Gets the names of the classes in the class hierarchy of the object.
        /// </summary>
        public IEnumerable<string> Classes => ((NSArray)this.Dictionary["$classes"]).Select(v => ((NSString)v).Content);

        /// <summary>
        /// Gets the most derived class from which the object is created.
        /// </summary>
        public string ClassName => ((NSString)this.Dictionary["$classname"]).Content;
    }
}
