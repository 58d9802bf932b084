using Claunia.PropertyList;
using System;
using System.Linq;

#nullable enable

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Provides common extension methods for instances of the <see cref="NSDictionary"/> type.
    /// </summary>
    internal static class NSDictionaryExtensions
    {
        /// <summary>
        /// Sorts the keys of the specified <paramref name="dictionary"/> by their actual name.
        /// </summary>
        /// <param name="dictionary">
        /// The dictionary to sort.
        /// </param>
        public static void SortByKey(this NSDictionary dictionary)
        {
            if (dictionary is null)
            {
                return;
            }

            // The keys are copied before sorting because the dictionary is cleared and refilled
            // below.
            string[] keySortOrder =
                dictionary.Keys.ToArray()
                .OrderBy(k => GetSortKey(k))
                .ToArray();

            // Values are captured in the sorted order so each index in objects matches the same
            // index in keySortOrder.
            NSObject[] objects = keySortOrder.Select(k => dictionary[k]).ToArray();

            dictionary.Clear();

            for (int i = 0; i < keySortOrder.Length; i++)
            {
                // Re-adding in sorted order only yields sorted enumeration if NSDictionary keeps
                // insertion order.
                dictionary.Add(keySortOrder[i], objects[i]);
            }
        }

        private static string? GetSortKey(string key)
        {
            if (key == null)
            {
                return null;
            }

            // Prefixes are ignored only for ordering: "NS.objects" sorts as "objects" and "$class"
            // as "class", while the stored key keeps its prefix.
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
