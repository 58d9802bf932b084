/*
 * Compares file-hash dictionaries whose values are either raw hash bytes or nested dictionaries
 * that hold those bytes under a "hash" key.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Dalrilor.iOS.CodeSigning
{
    public class FilesEqualityComparer : HashEqualityComparer<string, object>
    {
        protected override byte[]? GetFileHash(object entry)
        {
            var hash = entry;

            if (hash is Dictionary<string, object> dictionary && dictionary.ContainsKey("hash"))
            {
                hash = dictionary["hash"];
            }

            // Any other value yields null, which the base comparer treats as a missing hash.
            return hash as byte[];
        }
    }
}
