/*
 * An NSString whose Equals compares references, so two instances with the same text are treated as
 * different keys.
 */
using Claunia.PropertyList;

namespace Dalrilor.iOS.Instruments.Archives
{
    public class NSUniqueString : NSString
    {
        public NSUniqueString(string value)
            : base(value)
        {
        }

        public override bool Equals(NSObject obj)
        {
            return this == obj;
        }

        public override bool Equals(object obj)
        {
            // Only this exact instance is equal, even when another string has identical content.
            return this == obj;
        }

        public override int GetHashCode()
        {
            // Keeping the base hash stays consistent with reference equality, because a single
            // instance always yields the same hash.
            return base.GetHashCode();
        }
    }
}
