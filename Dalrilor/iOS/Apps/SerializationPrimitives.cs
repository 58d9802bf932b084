/*
 * Decides whether a plist string or number belongs to keyed-archive bookkeeping rather than to
 * payload data.
 */
using Claunia.PropertyList;
using System;

namespace Dalrilor.iOS.Apps
{
    public static class SerializationPrimitives
    {
        public static bool IsSerializationPrimitive(NSString obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var key = obj.Content;

            // Exact, case-sensitive matches against archiver keys and Foundation class names only;
            // a null Content matches none.
            return
                key == "$class" ||
                key == "$classes" ||
                key == "$classname" ||
                key == "NS.objects" ||
                key == "NS.keys" ||
                key == "NS.base" ||
                key == "NS.relative" ||
                key == "NS.string" ||
                key == "NSURL" ||
                key == "NSDictionary" ||
                key == "NSObject" ||
                key == "NSMutableDictionary" ||
                key == "NSMutableArray" ||
                key == "NSArray" ||
                key == "NSUUID" ||
                key == "NSKeyedArchiver" ||
                key == "NSMutableString" ||
                key == "NSError";
        }

        public static bool IsSerializationPrimitive(NSNumber n)
        {
            if (n == null)
            {
                throw new ArgumentNullException(nameof(n));
            }

            // Only an integer-typed number equal to 2 matches; a real number 2.0 fails the
            // isInteger test.
            return n.isInteger() && n.ToInt() == 2;
        }
    }
}
