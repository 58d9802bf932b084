using System;
using System.Collections.Generic;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides extension methods related to <see cref="IDictionary{TKey,TValue}"/>.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Gets the value associated with the specified key if it exists in the dictionary, or null otherwise.
        /// </summary>
        /// <param name="dictionary">The dictionary to search.</param>
        /// <param name="key">The key to search for.</param>
        /// <typeparam name="TKey">Dictionary key type.</typeparam>
        /// <typeparam name="TValue">Dictionary value type.</typeparam>
        /// <returns>The value if it is found. Otherwise the default value of TValue type, i.e. null reference for reference types.</returns>
        public static TValue GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            // A missing key and a key stored with the default value both return default(TValue),
            // so callers cannot tell the two apart.
            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }
            else
            {
                return default(TValue);
            }
        }

        /// <summary>
        /// Gets the key of the specified value.
        /// </summary>
        /// <param name="dictionary">The dictionary to search.</param>
        /// <param name="value">The value to search for.</param>
        /// <typeparam name="TKey">Dictionary key type.</typeparam>
        /// <typeparam name="TValue">Dictionary value type.</typeparam>
        /// <returns>The first key that is associated with the specified value.</returns>
        public static TKey GetKeyForValueOrNull<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue value)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            // The lookup is linear in the number of entries. When several keys hold the value, the
            // first one in the dictionary's enumeration order wins.
            if (dictionary.ContainsValue(value))
            {
                foreach (var key in dictionary.Keys)
                {
                    // object.Equals also matches null, so a null value finds a key whose stored
                    // value is null.
                    if (object.Equals(dictionary[key], value))
                    {
                        return key;
                    }
                }
            }

            // For value-type keys a miss returns default(TKey), e.g. 0 for int, which looks the
            // same as a real key 0.
            return default(TKey);
        }
    }
}
