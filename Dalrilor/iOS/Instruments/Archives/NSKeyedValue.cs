/*
 * Base wrapper for one dictionary inside a keyed archive. It keeps that dictionary together with
 * the unarchiver whose $objects table its references point into. GetValue and GetArray resolve UID
 * values through that table, and ResolveStringValue maps the "$null" marker to null.
 */
using Claunia.PropertyList;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.iOS.Instruments.Archives
{
    public class NSKeyedValue
    {
        public NSKeyedValue(NSObject inner, NSKeyedUnarchiver archive)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            if (!(inner is NSDictionary))
            {
                throw new ArgumentOutOfRangeException(nameof(inner));
            }

            if (archive == null)
            {
                throw new ArgumentNullException(nameof(archive));
            }

            this.Dictionary = (NSDictionary)inner;
            this.Archive = archive;
        }

        public NSKeyedUnarchiver Archive { get; private set; }

        public NSDictionary Dictionary { get; private set; }

        /// <summary>
        /// Resolves a UID stored under the key into the object it references; other values pass
        /// through unchanged.
        /// </summary>
        public NSObject GetValue(string key)
        {
            var raw = this.Dictionary[key];
            return Resolve(raw);
        }

        public List<NSObject> GetArray(string key)
        {
            return ((NSArray)this.Dictionary[key])
                .Select(v => Resolve(v))
                .ToList();
        }

        /// <summary>
        /// Follows a single level only: UID 4 returns $objects[4] even when that entry is itself a
        /// UID.
        /// </summary>
        public NSObject Resolve(NSObject value)
        {
            if (value is UID uid)
            {
                int index = (int)uid.ToUInt64();
                return this.Archive.Objects[index];
            }

            return value;
        }

        public string GetStringValue(string key)
        {
            // Throws an invalid cast when the resolved value is not an NSString.
            var value = (NSString)GetValue(key);
            return value.Content;
        }

        internal string ResolveStringValue(NSString value)
        {
            // A null NSString yields null here too.
            var content = value?.Content;

            if (content == "$null")
            {
                return null;
            }

            return content;
        }
    }
}
