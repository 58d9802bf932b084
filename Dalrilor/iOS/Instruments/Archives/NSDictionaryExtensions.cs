/*
 * Reorders an NSDictionary in place so that its keys sort by name, with a leading "NS." or "$"
 * ignored. It takes the keys and values out, clears the dictionary and adds them back in sorted
 * order.
 */
using System;
using System.Linq;
using Claunia.PropertyList;

namespace Dalrilor.iOS.Instruments.Archives
{
    public static class NSDictionaryExtensions
    {
        /// <summary>
        /// Sorts a dictionary by key. NS. and $ keys are sorted without the prefix.
        /// </summary>
        /// <param name="dictionary">The dictionary to sort.</param>
        public static void SortByKey(this NSDictionary dictionary)
        {
            if (dictionary == null)
            {
                return;
            }

            // For example, "$class", "NS.keys" and "NS.objects" sort as "class", "keys" and
            // "objects".
            var keys = dictionary.Keys.ToArray().OrderBy(k => GetSortKey(k)).ToArray();
            var values = keys.Select(k => dictionary[k]).ToArray();

            // Values are captured first because Clear removes them from the dictionary.
            dictionary.Clear();
            for (int i = 0; i < keys.Length; i++)
            {
                dictionary.Add(keys[i], values[i]);
            }
        }

        private static string? GetSortKey(string key)
        {
            if (key == null)
            {
                return null;
            }

            if (key.StartsWith("NS."))
            {
                return key.Substring(3);
            }

            if (key.StartsWith("$"))
            {
                return key.Substring(1);
            }

            return key;
        }
    }
}
