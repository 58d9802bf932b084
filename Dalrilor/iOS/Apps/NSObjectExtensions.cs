/*
 * Converts between plist object trees and plain .NET values in both directions. GetValue walks an
 * NSObject tree and returns nested object arrays and string-keyed dictionaries. GetPListValue
 * turns a .NET value back into an NSObject, recursing into string/object pair sequences.
 * PropertyList's array and dictionary setters call GetPListValue, so the types it accepts decide
 * what those setters can store.
 */
using Claunia.PropertyList;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Provides extension methods for the <see cref="NSObject"/> class.
    /// </summary>
    public static class NSObjectExtensions
    {
        /// <summary>
        /// Gets the value of a <see cref="NSObject"/>.
        /// </summary>
        /// <param name="element">
        /// The <see cref="NSObject"/> whose value to get.
        /// </param>
        /// <returns>
        /// The value of <paramref name="element"/>.
        /// </returns>
        public static object GetValue(this NSObject element)
        {
            // A null node maps to null here, but GetPListValue throws on null, so a null does not
            // survive a round trip.
            if (element == null)
            {
                return null;
            }

            // Scalar nodes (number, data, date, string) are unwrapped by the library's own
            // ToObject conversion.
            if (element is NSNumber)
            {
                return element.ToObject();
            }

            if (element is NSData)
            {
                return element.ToObject();
            }

            if (element is NSDate)
            {
                return element.ToObject();
            }

            if (element is NSString)
            {
                return element.ToObject();
            }

            if (element is NSArray)
            {
                // Arrays are converted element by element through this method, so nested
                // containers become object[] or Dictionary<string, object>, not library objects.
                return (element as NSArray).Cast<NSObject>().Select(value => GetValue(value)).ToArray();
            }

            if (element is NSDictionary)
            {
                // Each value is converted recursively; keys stay strings, so an empty dictionary
                // gives an empty Dictionary.
                var dictionary = element as NSDictionary;
                var result = new Dictionary<string, object>();

                foreach (var key in dictionary.Keys)
                {
                    result.Add(key, GetValue(dictionary.ObjectForKey(key)));
                }

                return result;
            }

            // Any other NSObject subtype is rejected, not passed through.
            throw new ArgumentOutOfRangeException(nameof(element));
        }

        public static NSObject GetPListValue(object value)
        {
            if (value == null)
            {
                // This check also applies to every nested value, so one null inside a dictionary
                // fails the whole conversion.
                throw new ArgumentNullException(nameof(value));
            }

            // Values that are already plist objects are returned as they are, so callers can mix
            // prepared NSObjects with plain values.
            if (value is NSObject)
            {
                return (NSObject)value;
            }

            if (value is bool)
            {
                return new NSNumber((bool)value);
            }

            if (value is byte[])
            {
                return new NSData((byte[])value);
            }

            if (value is DateTime)
            {
                return new NSDate((DateTime)value);
            }

            if (value is double)
            {
                return new NSNumber((double)value);
            }

            if (value is int)
            {
                return new NSNumber((int)value);
            }

            if (value is long)
            {
                return new NSNumber((long)value);
            }

            if (value is string)
            {
                return new NSString((string)value);
            }

            // Any sequence of string/object pairs matches here, including Dictionary and
            // ReadOnlyDictionary, and each value is converted recursively.
            if (value is IEnumerable<KeyValuePair<string, object>>)
            {
                var dictionary = new NSDictionary();

                foreach (var item in (IEnumerable<KeyValuePair<string, object>>)value)
                {
                    dictionary.Add(item.Key, GetPListValue(item.Value));
                }

                return dictionary;
            }

            if (value is Dictionary<string, object>)
            {
                var dictionary = new NSDictionary();

                foreach (var item in (Dictionary<string, object>)value)
                {
                    dictionary.Add(item.Key, GetPListValue(item.Value));
                }

                return dictionary;
            }

            // Types with no branch, such as float, short or uint, are rejected.
            throw new ArgumentOutOfRangeException(nameof(value));
        }
    }
}
