/*
 * Compares property-list NSObject values for use as keys in hashed collections. UID, NSNumber and
 * the NSString values that IsSerializationPrimitive accepts are compared by value through their
 * own Equals and hashed from their content. Every other object falls back to == and its own
 * GetHashCode.
 */
using Claunia.PropertyList;
using System.Collections.Generic;

namespace Dalrilor.iOS.Apps
{
    public class GetObjectEqualityComparer : EqualityComparer<NSObject>
    {
        public override bool Equals(NSObject x, NSObject y)
        {
            // The branch is chosen by x's type alone; y may be any NSObject and is handed to
            // x.Equals.
            if (x is UID)
            {
                return x.Equals(y);
            }

            if (x is NSNumber)
            {
                return x.Equals(y);
            }

            if (x is NSString nsString && nsString.IsSerializationPrimitive())
            {
                // Treat references to primitive serializable values as equal to the actual values.
                return x.Equals(y);
            }

            return x == y;
        }

        public override int GetHashCode(NSObject obj)
        {
            if (obj == null)
            {
                return 0;
            }

            if (obj is UID uid)
            {
                return uid.GetHashCode();
            }

            if (obj is NSNumber nsNumber)
            {
                // Hashes the boxed value that ToObject returns rather than the wrapper, so the
                // hash code comes from the number's content.
                return nsNumber.ToObject().GetHashCode();
            }

            if (obj is NSString nsString && nsString.IsSerializationPrimitive())
            {
                // Treat references to primitive serializable values the same as the actual values.
                return nsString.Content.GetHashCode();
            }

            return obj.GetHashCode();
        }
    }

}
