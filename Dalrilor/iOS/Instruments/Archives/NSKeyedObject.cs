/*
 * Wraps one dictionary from a keyed archive and turns it into plain .NET values. Class, Keys,
 * Objects and Children are read from the dictionary on first access and cached, with UID
 * references resolved through the owning unarchiver. ToObject chooses the result's shape from the
 * class name: a Collection for array and set classes, a Uri or Guid for NSURL and NSUUID, and a
 * string-keyed dictionary otherwise. ToKeyedObject recurses through nested dictionaries and
 * arrays, so one call unpacks a whole object graph.
 */
using Claunia.PropertyList;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.iOS.Instruments.Archives
{
    public class NSKeyedObject : NSKeyedValue
    {
        /// <summary>
        /// These caches stay null until their property is first read; Keys and Objects also stay
        /// null when the matching archive key is missing.
        /// </summary>
        NSKeyedClass @class;
        List<string> keys;

        List<NSObject> objects;

        Dictionary<string, NSObject> children;

        /// <summary>
        /// The base constructor rejects a null or non-dictionary inner value and a null archive.
        /// </summary>
        public NSKeyedObject(NSObject inner, NSKeyedUnarchiver archive) : base (inner, archive)
        {
        }

        /// <summary>
        /// Resolved from the $class entry on first read; null when there is no $class, and ToObject
        /// then returns a plain dictionary.
        /// </summary>
        public NSKeyedClass Class
        {
            get
            {
                if (@class == null && Dictionary.ContainsKey("$class"))
                {
                    @class = new NSKeyedClass(this.GetValue("$class"), this.Archive);
                }

                return @class;
            }
        }

        public List<string> Keys
        {
            get
            {
                if (keys == null && Dictionary.ContainsKey("NS.keys"))
                {
                    keys = new List<string>();
                    // Each key is resolved through the objects table and turned into text by
                    // ToKey, so a numeric key 7 becomes "7".
                    var entries = GetArray("NS.keys").Select(v => ToKey(v));
                    keys.AddRange(entries);
                }

                return keys;
            }
        }

        public List<NSObject> Objects
        {
            get
            {
                if (objects == null && Dictionary.ContainsKey("NS.objects"))
                {
                    // GetArray resolves each UID element, so the cached list holds the referenced
                    // objects rather than the UIDs.
                    objects = GetArray("NS.objects");
                }

                return objects;
            }
        }

        public Dictionary<string, NSObject> Children
        {
            get
            {
                if (children == null)
                {
                    children = new Dictionary<string, NSObject>();

                    // When both arrays are present, keys and values pair by index: keys ["a","b"]
                    // with objects [x,y] give a→x and b→y.
                    if (this.Dictionary.ContainsKey("NS.keys") && this.Dictionary.ContainsKey("NS.objects"))
                    {
                        var keys = this.Keys;
                        var values = this.Objects;

                        // Unequal lengths cannot be paired, so this throws; a repeated key also
                        // throws from Dictionary.Add below.
                        if (keys.Count != values.Count)
                        {
                            throw new InvalidOperationException();
                        }

                        for (int i = 0; i < keys.Count; i++)
                        {
                            this.children.Add(keys[i], values[i]);
                        }
                    }
                    else
                    { 
                        // Otherwise every entry whose key does not start with $ becomes a child,
                        // so metadata is skipped: {"$class": UID 5, "name": UID 3} yields only
                        // name → $objects[3].
                        foreach (var pair in this.Dictionary)
                        {
                            if (!pair.Key.StartsWith("$", StringComparison.OrdinalIgnoreCase))
                            {
                                this.children.Add(pair.Key, Resolve(pair.Value));
                            }
                        }
                    }
                }

                return children;
            }
        }

        public object ToObject()
        {
            if (this.Class == null)
            {
                return this.ToDictionary();
            }

            // Array and set classes, mutable or not, all become a Collection in archive order,
            // with each element converted recursively.
            if (this.Class.ClassName == ("NSArray") || this.Class.ClassName == "NSMutableArray" || this.Class.ClassName == "NSSet" || this.Class.ClassName == "NSMutableSet")
            {
                var collection = new System.Collections.ObjectModel.Collection<object>();

                foreach (var o in this.Objects)
                {
                    collection.Add(ToKeyedObject(o));
                }

                return collection;
            }
            else if (this.Class.ClassName == "NSURL")
            {
                // NSURL and NSUUID entries are first flattened to a dictionary so NSUrl and NSUuid
                // can read their NS.* keys and return a Uri or Guid.
                return new NSUrl(this.ToDictionary()).Value;
            }
            else if (this.Class.ClassName == "NSUUID")
            {
                return new NSUuid(this.ToDictionary()).Value;
            }

            return ToDictionary();
        }

        /// <summary>
        /// Builds a new dictionary on each call, converting every cached child recursively.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();

            foreach (var child in this.Children)
            {
                dictionary.Add(child.Key, ToKeyedObject(child.Value));
            }

            return dictionary;
        }

        /// <summary>
        /// Only strings and numbers are accepted as keys; any other plist type throws.
        /// </summary>
        private string ToKey(NSObject o)
        {
            if (o is NSString s)
            {
                return s.Content;
            }
            else if (o is NSNumber n)
            {
                return n.ToObject().ToString();
            }

            throw new ArgumentOutOfRangeException(nameof(o));
        }

        private object ToKeyedObject(NSObject value)
        {
            // Resolving first lets a UID anywhere in the graph be followed before its type is
            // checked.
            value = Resolve(value);
            if (value is NSDictionary dict)
            {
                // A nested dictionary gets its own wrapper over the same unarchiver, so its
                // references resolve against the same $objects table.
                return new NSKeyedObject(dict, this.Archive).ToObject();
            }
            else if (value is NSArray array)
            {
                var collection = new System.Collections.ObjectModel.Collection<object>();

                for (int i = 0; i < array.Count; i++)
                {
                    collection.Add(ToKeyedObject(array[i]));
                }

                return collection;
            }
            else if (value is NSString s)
            {
                // The "$null" marker string becomes null; any other string is returned as its
                // content.
                return this.ResolveStringValue(s);
            }

            // Any other plist value uses the library's own conversion to a .NET object.
            return value.ToObject();
        }
    }
}
