/*
 * Maps between property list values and .NET objects by reflection, with all state kept in locals.
 * Reading starts at MapToType<T>, which hands the value to ConvertValue; that recurses through
 * dictionaries (into dictionary types or new objects via MapToType), through lists (into arrays or
 * lists) and through scalars (parsed or passed to Convert.ChangeType). Writing goes the other way:
 * ToDictionary reads the ordered properties, ToPlainValue flattens each value to strings, numbers,
 * lists and dictionaries, and ToPlist turns that result into NSObject values through ToNSObject.
 * GetKey names each property in both directions, so a key written by ToDictionary is the key
 * MapToType looks up.
 */
using Claunia.PropertyList;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Dalrilor.Devices.iOS.Webkit
{
    /// <summary>
    /// Maps property list values (as returned by <see cref="NSObject.ToObject"/>) to objects and
    /// back. A property is mapped to the key named by its <see cref="MapperPropertyAttribute"/>,
    /// or else to its own name.
    /// </summary>
    public static class Mapper
    {
        /// <summary>
        /// Maps a property list dictionary to a new object of type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">
        /// The type to create.
        /// </typeparam>
        /// <param name="value">
        /// A <see cref="Dictionary{TKey, TValue}"/> of <see cref="string"/> and <see cref="object"/>.
        /// </param>
        /// <param name="ignoreAdditionalProperties">
        /// <see langword="true"/> to skip keys that <typeparamref name="T"/> does not define; <see langword="false"/>
        /// to throw an <see cref="InvalidDataException"/> for them.
        /// </param>
        /// <returns>
        /// The new object.
        /// </returns>
        public static T MapToType<T>(object value, bool ignoreAdditionalProperties)
        {
            // Any value is accepted, not only a dictionary. A null value gives null for a
            // reference T and default(T) for a value T, and a result that is not a T throws
            // InvalidCastException at the cast.
            return (T)ConvertValue(value, typeof(T), ignoreAdditionalProperties);
        }

        /// <summary>
        /// Maps a property list dictionary to a new object of type <paramref name="type"/>.
        /// </summary>
        /// <param name="value">
        /// The dictionary to map.
        /// </param>
        /// <param name="type">
        /// The type to create.
        /// </param>
        /// <param name="ignoreAdditionalProperties">
        /// <see langword="true"/> to skip keys that <paramref name="type"/> does not define.
        /// </param>
        /// <returns>
        /// The new object.
        /// </returns>
        public static object MapToType(Dictionary<string, object> value, Type type, bool ignoreAdditionalProperties)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // nonPublic: true lets a private parameterless constructor be used; a type with no
            // parameterless constructor throws MissingMethodException.
            object result = Activator.CreateInstance(type, nonPublic: true);
            // Keys are compared ordinally, so "id" does not find a property keyed "Id". Two
            // properties that end up with the same key make ToDictionary throw ArgumentException.
            var properties = GetProperties(type).ToDictionary(p => GetKey(p), StringComparer.Ordinal);

            foreach (var entry in value)
            {
                if (!properties.TryGetValue(entry.Key, out PropertyInfo property))
                {
                    if (ignoreAdditionalProperties)
                    {
                        continue;
                    }

                    throw new InvalidDataException($"The type {type.Name} has no property for the key '{entry.Key}'.");
                }

                var convert = property.GetCustomAttribute<MapperConvertAttribute>();
                object propertyValue;

                // The converter is used only when the entry holds a dictionary; any other value
                // for an attributed property goes through ConvertValue like the rest.
                if (convert != null && entry.Value is Dictionary<string, object> dictionary)
                {
                    // A new converter is created for each entry, so the converter type needs a
                    // public parameterless constructor.
                    var converter = (IMapperConverter)Activator.CreateInstance(convert.ConverterType);
                    propertyValue = converter.Convert(dictionary);
                }
                else
                {
                    propertyValue = ConvertValue(entry.Value, property.PropertyType, ignoreAdditionalProperties);
                }

                // Properties whose key is absent from the input keep whatever the constructor gave
                // them.
                property.SetValue(result, propertyValue);
            }

            return result;
        }

        /// <summary>
        /// Writes the properties of an object which have a value into a dictionary.
        /// </summary>
        /// <param name="value">
        /// The object to write.
        /// </param>
        /// <param name="isSorted">
        /// <see langword="true"/> to write the keys in ordinal order; <see langword="false"/> to
        /// write them in the <see cref="MapperPropertyOrder.Default"/> order.
        /// </param>
        /// <returns>
        /// The dictionary.
        /// </returns>
        public static Dictionary<string, object> ToDictionary(object value, bool isSorted)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var properties = OrderProperties(value.GetType());

            if (isSorted)
            {
                // Sorting replaces the attribute order entirely, so Order has no effect when
                // isSorted is true.
                properties = properties.OrderBy(p => GetKey(p), StringComparer.Ordinal);
            }

            return ToDictionary(value, properties);
        }

        /// <summary>
        /// Writes the properties of an object which have a value into a dictionary.
        /// </summary>
        /// <param name="value">
        /// The object to write.
        /// </param>
        /// <param name="order">
        /// The order of the keys.
        /// </param>
        /// <returns>
        /// The dictionary.
        /// </returns>
        public static Dictionary<string, object> ToDictionary(object value, MapperPropertyOrder order)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return ToDictionary(value, OrderProperties(value.GetType()));
        }

        /// <summary>
        /// Converts a dictionary, as returned by <see cref="ToDictionary(object, bool)"/>, into a
        /// property list dictionary.
        /// </summary>
        /// <param name="value">
        /// The dictionary to convert.
        /// </param>
        /// <returns>
        /// The property list dictionary.
        /// </returns>
        public static NSDictionary ToPlist(Dictionary<string, object> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return (NSDictionary)ToNSObject(value);
        }

        private static Dictionary<string, object> ToDictionary(object value, IEnumerable<PropertyInfo> properties)
        {
            var result = new Dictionary<string, object>();

            foreach (var property in properties)
            {
                object propertyValue = property.GetValue(value);

                // Null properties write no key at all; reading the dictionary back leaves those
                // properties at their constructed defaults.
                if (propertyValue != null)
                {
                    // SerializeAsIs passes the value to ToPlist unchanged, so ToNSObject must be
                    // able to handle it directly. Two properties with the same key throw here on
                    // Add.
                    result.Add(GetKey(property), property.GetCustomAttribute<MapperPropertyAttribute>()?.SerializeAsIs == true ? propertyValue : ToPlainValue(propertyValue));
                }
            }

            return result;
        }

        private static object ToPlainValue(object value)
        {
            // The order of cases matters: string and byte[] come before IEnumerable so a string is
            // not split into characters and bytes stay one data value.
            switch (value)
            {
                case null:
                    return null;
                case string _:
                case byte[] _:
                case bool _:
                case DateTime _:
                case NSObject _:
                    return value;
                case Enum e:
                    // An enum is written by member name, for example Warning as "Warning";
                    // ConvertValue parses it back ignoring case.
                    return e.ToString();
                case Guid guid:
                    return guid.ToString().ToUpperInvariant();
                case Version version:
                    return version.ToString();
                case IPAddress address:
                    return address.ToString();
                case IDictionary dictionary:
                    var map = new Dictionary<string, object>();
                    // Keys become invariant strings, so an int key 1 is written as "1".
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        map.Add(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), ToPlainValue(entry.Value));
                    }

                    return map;
                case IEnumerable enumerable:
                    // The result is a List<object>, which ToNSObject matches as IList<object>.
                    return enumerable.Cast<object>().Select(ToPlainValue).ToList();
            }

            if (value.GetType().IsPrimitive || value is decimal)
            {
                return value;
            }

            // Any other value is treated as a nested object and written as a dictionary of its own
            // properties in attribute order.
            return ToDictionary(value, OrderProperties(value.GetType()));
        }

        private static NSObject ToNSObject(object value)
        {
            switch (value)
            {
                case NSObject o:
                    return o;
                case Dictionary<string, object> dictionary:
                    var result = new NSDictionary();
                    foreach (var entry in dictionary)
                    {
                        result.Add(entry.Key, ToNSObject(entry.Value));
                    }

                    return result;
                case IList<object> list:
                    return new NSArray(list.Select(ToNSObject).ToArray());
                case byte[] data:
                    return new NSData(data);
                case string s:
                    return new NSString(s);
                case bool b:
                    return new NSNumber(b);
                case DateTime d:
                    return new NSDate(d);
                case float f:
                    return new NSNumber(f);
                case double d:
                    return new NSNumber(d);
                case decimal m:
                    return new NSNumber((double)m);
                // The cast wraps: a value above long.MaxValue, such as 2^63, becomes
                // long.MinValue.
                case ulong u:
                    return new NSNumber((long)u);
                default:
                    // Every remaining numeric type is widened to Int64, for example an int 42
                    // becomes NSNumber 42.
                    return new NSNumber(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
        }

        private static object ConvertValue(object value, Type type, bool ignoreAdditionalProperties)
        {
            if (value == null)
            {
                // A missing value for a non-nullable value type becomes its default, for example 0
                // for int; int? and reference types get null.
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }

            // int? is unwrapped to int here, so a boxed int passes the instance check below.
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            if (type.IsEnum)
            {
                // A name matches ignoring case, so "warning" gives Warning; a number is converted
                // through Int64 and may give a value with no named member.
                return value is string name ? Enum.Parse(type, name, ignoreCase: true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            if (type == typeof(Version))
            {
                // A value that is not a string throws InvalidCastException here; the same holds
                // for the Guid and IPAddress parses below.
                return Version.Parse((string)value);
            }

            if (type == typeof(IPAddress))
            {
                // A byte array is read as the raw address bytes, 4 for IPv4 or 16 for IPv6.
                return value is byte[] address ? new IPAddress(address) : IPAddress.Parse((string)value);
            }

            if (type == typeof(Guid))
            {
                return Guid.Parse((string)value);
            }

            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (value is Dictionary<string, object> dictionary)
            {
                // An interface target such as IDictionary<string, int> gets a Dictionary<,> with
                // the same type arguments; a concrete target must have a parameterless constructor
                // and implement the non-generic IDictionary.
                var dictionaryType = GetGenericInterface(type, typeof(IDictionary<,>));

                if (dictionaryType != null)
                {
                    var target = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(dictionaryType.GetGenericArguments()) : type);
                    var valueType = dictionaryType.GetGenericArguments()[1];
                    foreach (var entry in dictionary)
                    {
                        // Keys are added as strings, so the target's key type has to accept a
                        // string.
                        target.Add(entry.Key, ConvertValue(entry.Value, valueType, ignoreAdditionalProperties));
                    }

                    return target;
                }

                return MapToType(dictionary, type, ignoreAdditionalProperties);
            }

            if (value is IEnumerable items && !(value is string) && !(value is byte[]))
            {
                if (type.IsArray)
                {
                    // Each element is converted first and then copied into an array of the element
                    // type, so an object[] of ints becomes an int[].
                    var elements = items.Cast<object>().Select(i => ConvertValue(i, type.GetElementType(), ignoreAdditionalProperties)).ToArray();
                    var array = Array.CreateInstance(type.GetElementType(), elements.Length);
                    Array.Copy(elements, array, elements.Length);
                    return array;
                }

                // IList<> is preferred, then ICollection<>, then IEnumerable<>. A type that has
                // none of them falls through to Convert.ChangeType.
                var listType = GetGenericInterface(type, typeof(IList<>)) ?? GetGenericInterface(type, typeof(ICollection<>)) ?? GetGenericInterface(type, typeof(IEnumerable<>));

                if (listType != null)
                {
                    var elementType = listType.GetGenericArguments()[0];
                    // An interface target gets a List<T>; a concrete target must implement the
                    // non-generic IList.
                    var list = (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(elementType) : type);
                    foreach (var item in items)
                    {
                        list.Add(ConvertValue(item, elementType, ignoreAdditionalProperties));
                    }

                    return list;
                }
            }

            // This handles number conversions, for example long 5 to int 5; a value out of range
            // throws OverflowException, and an unsupported pair throws InvalidCastException.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static Type GetGenericInterface(Type type, Type genericInterface)
        {
            // The type itself is checked first because GetInterfaces on an interface such as
            // IList<int> does not include the interface itself.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface)
            {
                return type;
            }

            return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface);
        }

        private static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            // Only public instance properties that can be both read and written, and that are not
            // indexers, take part. One property is kept for each name, the first one reflection
            // returns.
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.First());
        }

        private static IEnumerable<PropertyInfo> OrderProperties(Type type)
        {
            // Attributed properties come first by ascending Order; unattributed ones count as
            // int.MaxValue and ties keep their reflection order. For example, A with Order 2, B
            // without an attribute and C with Order 1 give C, A, B.
            return GetProperties(type)
                .Select((p, index) => (Property: p, Index: index))
                .OrderBy(p => p.Property.GetCustomAttribute<MapperPropertyAttribute>()?.Order ?? int.MaxValue)
                .ThenBy(p => p.Index)
                .Select(p => p.Property);
        }

        private static string GetKey(PropertyInfo property)
        {
            // A null PropertyName, like a missing attribute, falls back to the property's own
            // name.
            return property.GetCustomAttribute<MapperPropertyAttribute>()?.PropertyName ?? property.Name;
        }
    }
}
