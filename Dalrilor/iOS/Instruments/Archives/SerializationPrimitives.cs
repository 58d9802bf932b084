/*
 * Tests plist values against a fixed set of names and one number that make up the structure of a
 * keyed archive.
 */
using Claunia.PropertyList;
using System;

namespace Dalrilor.iOS.Instruments.Archives
{
    public static class SerializationPrimitives
    {
        /// <summary>
        /// Null throws; otherwise the result is true when the text equals any listed class name or
        /// archive key, using ordinal, case-sensitive comparison, so "nsarray" gives false.
        /// </summary>
        public static bool IsSerializationPrimitive(NSString obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            string content = obj.Content;

            return ((content == "NSObject" || content == "NSDictionary" || content == "NSMutableDictionary" || content == "NSArray" || content == "NSMutableArray" || content == "NSError" ||
                content == "NSUUID" || content == "NSURL") || content == "NSMutableString") || (((((content == "NS.objects") || (content == "NS.keys")) || ((content == "NS.base") || (content == "NS.relative"))) || (((content == "NS.string") || (content == "$classname")) || ((content == "$classes") || (content == "$class")))) || content == "NSKeyedArchiver");
        }

        public static bool IsSerializationPrimitive(NSNumber n)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n");
            }
            // True only for an integer NSNumber equal to 2; a number stored as a non-integer type
            // gives false whatever its value.
            return n.isInteger() && (n.ToInt() == 2);
        }
    }
}
