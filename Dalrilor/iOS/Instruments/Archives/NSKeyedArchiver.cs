using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Claunia.PropertyList;

namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Serializes objects that were returned from <see cref="NSKeyedUnarchiver"/> back
    /// into a <see cref="NSKeyedArchive"/>.
    /// </summary>
    public class NSKeyedArchiver
    {
        private NSDictionary dictionary;
        private NSKeyedArchive archive;
        private readonly Dictionary<string, UID> classes = new Dictionary<string, UID>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NSKeyedArchiver"/> class.
        /// </summary>
        /// <param name="order">Specifies whether the $archiver and $top dictionary keys are written first.</param>
        public NSKeyedArchiver(NSKeyedArchiveOrder order = NSKeyedArchiveOrder.Default)
        {
            this.dictionary = new NSDictionary();
            // The archive works on this.dictionary in place, so Archive() can return that
            // dictionary.
            this.archive = new NSKeyedArchive(this.dictionary, order);
        }

        /// <summary>
        /// Returns an <see cref="NSDictionary"/> that represents a .NET object hierarchy.
        /// </summary>
        /// <param name="value">The hierarchy to serialize.</param>
        /// <param name="deduplicateValues">Indicates whether specific values should be deduplicated.</param>
        /// <param name="order">Specifies whether the $archiver and $top dictionary keys are written first.</param>
        /// <returns>An <see cref="NSDictionary"/>.</returns>
        public static NSDictionary FromObject(object value, Func<NSObject, bool>? deduplicateValues = null, NSKeyedArchiveOrder order = NSKeyedArchiveOrder.Default)
        {
            return new NSKeyedArchiver(order).Archive(value, deduplicateValues);
        }

        /// <summary>
        /// Returns an <see cref="NSDictionary"/> that represents a .NET object hierarchy.
        /// </summary>
        /// <param name="value">The hierarchy to serialize.</param>
        /// <param name="deduplicateValues">Indicates whether specific values should be deduplicated.</param>
        /// <returns>An <see cref="NSDictionary"/>.</returns>
        public NSDictionary Archive(object value, Func<NSObject, bool>? deduplicateValues = null)
        {
            this.archive.DeduplicateValues = deduplicateValues;

            UID root = this.Serialize(value);

            // Top is cleared so that calling Archive again on the same archiver keeps a single
            // root key.
            this.archive.Top.Clear();
            this.archive.Top.Add("root", root);

            return this.dictionary;
        }

        private UID Serialize(object? value)
        {
            if (value == null)
            {
                // Null is never added; UID 0 refers to the "$null" entry at index 0.
                return new UID(new byte[] { 0 });
            }

            // Only Collection<object> and Dictionary<string, object> (and their subclasses) are
            // treated as containers; every other value goes to NSObject.Wrap.
            if (value is Collection<object>)
            {
                return this.SerializeCollection((Collection<object>)value);
            }

            if (value is Dictionary<string, object>)
            {
                return this.SerializeDictionary((Dictionary<string, object>)value);
            }

            return this.SerializePrimitive(value);
        }

        private UID SerializeCollection(Collection<object> value)
        {
            NSDictionary dictionary = new NSDictionary();
            // The container is added before its children, so a parent always gets a lower index
            // than its contents.
            UID uid = this.archive.AddObject(dictionary);

            NSObject[] contents = value.Select(v => this.Serialize(v)).ToArray();
            NSArray array = new NSArray(contents);

            dictionary.Add("NS.objects", array);

            // The class entry is added after the children, so it comes after them in $objects.
            UID @class = this.SerializeClass(value, new string[] { "NSArray", "NSObject" });
            dictionary.Add("$class", @class);
            return uid;
        }

        private UID SerializeDictionary(Dictionary<string, object> value)
        {
            NSDictionary dictionary = new NSDictionary();
            UID uid = this.archive.AddObject(dictionary);

            // If none of the child keys is an NS key, we can save ourselves the effort of
            // sorting all of the keys
            if (!value.Keys.Any(k => k.StartsWith("NS.")) &&
                !(value is ISecureCoding))
            {
                NSObject[] keys = value.Keys.Select(k => this.Serialize(k)).ToArray();
                NSArray keyArray = new NSArray(keys);
                dictionary.Add("NS.keys", keyArray);

                List<UID> values = new List<UID>();
                values.AddRange(value.Values.Select(v => this.Serialize(v)));

                NSArray objectArray = new NSArray(values.ToArray());
                dictionary.Add("NS.objects", objectArray);

                UID @class = this.SerializeClass(value, new string[] { "NSDictionary", "NSObject" });
                dictionary.Add("$class", @class);
            }
            else
            {
                // ICustomSorting types keep their insertion order; all others are sorted ordinally
                // here and sorted again by SortByKey at the end.
                IEnumerable<string> keys = value is ICustomSorting ? value.Keys : value.Keys.OrderBy(k => k);

                // Serialize the object
                Dictionary<string, UID> serializedValues = new Dictionary<string, UID>();

                // Some values need to be pre-serialized
                if (value is IPreserializeValues)
                {
                    foreach (var key in ((IPreserializeValues)value).Values)
                    {
                        if (value.ContainsKey(key))
                        {
                            var childValue = value[key];

                            // Null, bool and NSNumber values are left to the main loop, because
                            // those are written inline and never stored in $objects.
                            if (childValue != null &&
                                !(childValue is bool) &&
                                !(childValue is NSNumber))
                            {
                                serializedValues.Add(key, this.Serialize(childValue));
                            }
                        }
                    }
                }

                bool isClassSerialized = false;
                foreach (string key in keys)
                {
                    // Some values need to be pre-serialized
                    if (serializedValues.ContainsKey(key))
                    {
                        dictionary.Add(key, serializedValues[key]);
                        continue;
                    }

                    // A "$class" entry in the source is replaced with the archive's class
                    // reference, wherever it appears in the key order.
                    if (key == "$class")
                    {
                        UID newClass = this.SerializeClass(value, new string[] { "NSDictionary", "NSObject" });
                        dictionary["$class"] = newClass;
                        isClassSerialized = true;
                        continue;
                    }

                    var childValue = value[key];

                    if (childValue == null)
                    {
                        // UID 0 refers to the "$null" entry, so a null field costs no new object.
                        dictionary.Add(key, new UID(new byte[] { 0 }));
                    }
                    else if (childValue is Dictionary<string, object> ||
                        childValue is Collection<object>)
                    {
                        // If the object is a child collection or dictionary,
                        // we need to serialize it, as the objects that were initially
                        // part of a $objects array are only ever a UID that refers
                        // to an object stored in the $objects array.
                        dictionary.Add(key, this.Serialize(childValue));
                    }
                    else if (childValue is int)
                    {
                        dictionary.Add(key, new NSNumber((int)childValue));
                    }
                    else if (value is IDirectSerialization || childValue is bool)
                    {
                        // Values that are only ever written in-line and never in the $objects
                        // values need to be directly serialized
                        dictionary.Add(key, NSObject.Wrap(childValue));
                    }
                    else if (childValue is NSNumber)
                    {
                        dictionary.Add(key, (NSNumber)childValue);
                    }
                    else
                    {
                        // Every primitive value needs to be serialized via SerializePrimitive()
                        dictionary.Add(key, this.Serialize(childValue));
                    }
                }

                if (!isClassSerialized)
                {
                    UID @class = this.SerializeClass(value, new string[] { "NSDictionary", "NSObject" });
                    dictionary["$class"] = @class;
                }

                if (!(value is ICustomSorting))
                {
                    dictionary.SortByKey();
                }
            }

            return uid;
        }

        private UID SerializePrimitive(object primitive)
        {
            NSObject wrapped = NSObject.Wrap(primitive);
            return this.archive.AddObject(wrapped);
        }

        private UID SerializeClass(object? maybeClassInfo, IEnumerable<string> defaultClassNames)
        {
            IEnumerable<string>? classNames = null;

            if (maybeClassInfo is IClassInformation)
            {
                classNames = ((IClassInformation)maybeClassInfo).ClassNames;
            }
            else
            {
                classNames = defaultClassNames;
            }

            // Classes are cached by their first name only, so two types with the same first name
            // but different hierarchies share the first entry written.
            string className = classNames.First();
            if (!this.classes.ContainsKey(className))
            {
                NSDictionary @class = new NSDictionary();
                @class.Add("$classname", className);

                NSArray classes = new NSArray(classNames.Select(c => new NSString(c)).ToArray());
                @class.Add("$classes", classes);

                this.classes.Add(className, this.archive.AddObject(@class));
            }

            return this.classes[className];
        }
    }
}
