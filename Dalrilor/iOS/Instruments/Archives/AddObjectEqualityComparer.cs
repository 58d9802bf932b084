using Claunia.PropertyList;
using System;
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Compares two objects for equality, for use in the <see cref="NSKeyedArchive.AddObject(NSObject)"/> method.
    /// </summary>
    public class AddObjectEqualityComparer : EqualityComparer<NSObject>
    {
        private readonly bool uidsAreEqual;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddObjectEqualityComparer"/> class.
        /// </summary>
        /// <param name="uidsAreEqual">
        /// Indicates whether two <see cref="UID"/> objects are considered equal, if they represent the same value.
        /// </param>
        public AddObjectEqualityComparer(bool uidsAreEqual = false)
        {
            this.uidsAreEqual = uidsAreEqual;
        }

        /// <inheritdoc/>
        public override bool Equals(NSObject x, NSObject y)
        {
            // UIDs compare by value only when the comparer was created with uidsAreEqual set.
            if (this.uidsAreEqual && x is UID uidX && y is UID uidY)
            {
                return uidX.Equals(uidY);
            }

            // Include an exception for uids we do not test for equality by content
            // but by reference.
            if (x is UID || y is UID)
            {
                // Otherwise any UID compares unequal to everything but the same reference, so
                // AddObject never merges two references that happen to hold the same index.
                return x == y;
            }

            if (x is NSNumber nsNumberX && nsNumberX.isInteger() &&
                y is NSNumber nsNumberY && nsNumberY.isInteger())
            {
                // Integers compare by their boxed values, so equal numbers share one entry in
                // $objects.
                return nsNumberX.ToObject().Equals(nsNumberY.ToObject());
            }

            if (x is NSString nsStringX && y is NSString nsStringY)
            {
                // Only strings that are serialization primitives are merged by content; other
                // strings compare by reference.
                if (!SerializationPrimitives.IsSerializationPrimitive(nsStringX) ||
                    !SerializationPrimitives.IsSerializationPrimitive(nsStringY))
                {
                    return x == y;
                }

                return string.Equals(nsStringX.Content, nsStringY.Content, StringComparison.Ordinal);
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

            if (obj is NSString nsString &&
                SerializationPrimitives.IsSerializationPrimitive(nsString))
            {
                // Hash codes follow the same split as Equals, so equal primitives land in the same
                // bucket.
                return nsString.Content.GetHashCode();
            }

            if (obj is NSNumber nsNumber &&
                nsNumber.isInteger())
            {
                return nsNumber.ToObject().GetHashCode();
            }

            // For UID objects, we do test by reference, so we can call the default implementation.
            return obj.GetHashCode();
        }
    }
}
