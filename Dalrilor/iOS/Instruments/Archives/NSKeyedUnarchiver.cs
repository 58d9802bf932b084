/*
 * Reads a keyed-archive plist dictionary whose $objects table is the target of every UID
 * reference. Unarchive is the entry point: values that are not dictionaries are converted
 * directly, while dictionaries go through UnpackTop. UnpackTop follows the root entry of $top and
 * hands a dictionary result to NSKeyedObject, which recurses from there.
 */
using Claunia.PropertyList;
using System;

namespace Dalrilor.iOS.Instruments.Archives
{
    public class NSKeyedUnarchiver
    {
        NSKeyedValue top;

        /// <summary>
        /// Only a non-null NSDictionary is accepted; anything else throws before any field is set.
        /// </summary>
        public NSKeyedUnarchiver(NSObject archive)
        {
            if (archive == null)
            {
                throw new ArgumentNullException(nameof(archive));
            }

            if (!(archive is NSDictionary))
            {
                throw new ArgumentOutOfRangeException(nameof(archive));
            }

            this.Archive = (NSDictionary)archive;
        }

        public NSDictionary Archive { get; private set; }

        public string Archiver
        {
            get
            {
                // Archiver and Version cast their entries directly and throw if the entry has
                // another plist type.
                return ((NSString)Archive["$archiver"]).Content;
            }
        }

        public int Version
        {
            get
            {
                return ((NSNumber)Archive["$version"]).ToInt();
            }
        }

        public NSKeyedValue Top
        {
            get
            {
                // The $top wrapper is created once and reused; it must itself be a dictionary or
                // NSKeyedValue throws.
                if (this.top == null)
                {
                    this.top = new NSKeyedValue(Archive["$top"], this);
                }

                return this.top;
            }
        }

        /// <summary>
        /// NSKeyedValue.Resolve indexes this array with each UID value.
        /// </summary>
        internal NSArray Objects
        {
            get
            {
                return (NSArray)Archive["$objects"];
            }
        }

        public static object Unarchive(NSObject value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is NSDictionary dict)
            {
                var unarchiver = new NSKeyedUnarchiver(value);
                return unarchiver.UnpackTop();
            }

            return value.ToObject();
        }

        public object UnpackTop()
        {
            // GetValue resolves the root UID into $objects, so root = UID 1 yields $objects[1].
            var top = this.Top.GetValue("root");
            if (top is NSDictionary dict)
            {
                return new NSKeyedObject(top, this).ToObject();
            }

            return top.ToObject();
        }
    }
}
