/*
 * Decides when two property-list objects count as the same entry. UIDs, numbers and primitive
 * strings are compared through their own Equals, while any other object, such as a dictionary or
 * array, matches only itself by reference. GetHashCode follows the same split, so value-compared
 * objects hash by content.
 */
using Claunia.PropertyList;
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Compares two objects for equality, for use in the <see cref="NSKeyedArchive.Objects"/> collection.
    /// </summary>
    public class GetObjectEqualityComparer : EqualityComparer<NSObject>
    {
        /// <inheritdoc/>
        public override bool Equals(NSObject x, NSObject y)
        {
            // Only the type of x picks the branch; y may be any object and goes to x's own Equals.
            if (x is UID)
            {
                return x.Equals(y);
            }

            if (x is NSNumber)
            {
                return x.Equals(y);
            }

            if (x is NSString nsString && SerializationPrimitives.IsSerializationPrimitive(nsString))
            {
                return x.Equals(y);
            }

            return x == y;
        }

        /// <inheritdoc/>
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
                // Hashing the boxed value from ToObject gives numbers that hold the same value the
                // same hash.
                return nsNumber.ToObject().GetHashCode();
            }

            if (obj is NSString nsString &&
                SerializationPrimitives.IsSerializationPrimitive(nsString))
            {
                return nsString.Content.GetHashCode();
            }

            return obj.GetHashCode();
        }
    }
}
