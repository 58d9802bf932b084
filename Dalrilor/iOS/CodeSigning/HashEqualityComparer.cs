/*
 * Decides whether two file-hash dictionaries describe the same files and logs the first reason
 * they differ through a shared logging holder. Equals first removes ignored keys from both sides.
 * It then compares the key counts, then the key sets, then each file's hash bytes, and stops at
 * the first mismatch. Subclasses decide how hash bytes are pulled from a dictionary value by
 * overriding GetFileHash. Nothing is logged until a logger is assigned to the shared instance.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Logs why hash dictionaries of files inside an app bundle were found to differ.
    /// </summary>
    public class HashEqualityComparerEventSource
    {
        /// <summary>
        /// Every comparer reports through this one instance, and its setter is private, so callers
        /// can only replace its Logger.
        /// </summary>
        public static HashEqualityComparerEventSource Instance { get; private set; } = new HashEqualityComparerEventSource();

        public ILogger Logger { get; set; }

        public void KeyCountMismatchCount(int xCount, int yCount)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(1, nameof(KeyCountMismatchCount)), "The keys in the hash dictionaries do not match. The x dictionary contains {0} keys; whereas the y dictionary contains {1} keys.", xCount, yCount);
            }
        }

        public void KeyCountMismatch(string xKeys, string yKeys)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(2, nameof(KeyCountMismatch)), "The keys in the hash dictionaries do not match. The x dictionary contains keys '{0}' which are not present in the y dictionary; whereas the y dictionary contains keys '{1}' which are not present in the x dictionary.", xKeys, yKeys);
            }
        }

        public void HashNotFound(string? key)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(3, nameof(HashNotFound)), "The keys in the hash dictionaries do not match. Could not find the hash for key {0} in at least one of the dictonaries.", key);
            }
        }

        public void HashMismatch(string key, string xHash, string yHash)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(4, nameof(HashMismatch)), "The hashes in the hash dictionaries do not match. The hash for file {0} is {1} in the x dictionary; but {2} in the y dictionary.", key, xHash, yHash);
            }
        }

        /// <summary>
        /// When no Logger is set, every log method returns without doing anything.
        /// </summary>
        private bool IsEnabled(LogLevel level) => this.Logger != null && this.Logger.IsEnabled(level);
    }

    /// <summary>
    /// Compares hash dictionaries of files inside an app bundle, to determine
    /// whether these lists are identical.
    /// </summary>
    public abstract class HashEqualityComparer<TKey, TValue> : IEqualityComparer<IReadOnlyDictionary<TKey, TValue>>
    {
        /// <summary>
        /// Keys listed here are removed from both dictionaries before any check, so a file that
        /// appears on only one side can still compare equal if it is ignored.
        /// </summary>
        public List<TKey> IgnoredItems { get; } = new List<TKey>();

        /// <summary>
        /// Determines whether x dictionary is equal to y dictionary.
        /// </summary>
        /// <remarks>
        /// Ignored items are not taken into account when comparing.
        /// </remarks>
        public bool Equals(IReadOnlyDictionary<TKey, TValue> x, IReadOnlyDictionary<TKey, TValue> y)
        {
            if (x == null)
            {
                throw new ArgumentNullException(nameof(x));
            }

            if (y == null)
            {
                throw new ArgumentNullException(nameof(y));
            }

            // Example: if "a" is ignored, x keys {a, b} and y keys {b} reduce to one key each, so
            // the count check passes.
            var xReducedKeys = x.Keys.Except(this.IgnoredItems).ToArray();
            var yReducedKeys = y.Keys.Except(this.IgnoredItems).ToArray();
            if (xReducedKeys.Length != yReducedKeys.Length)
            {
                HashEqualityComparerEventSource.Instance.KeyCountMismatchCount(xReducedKeys.Length, yReducedKeys.Length);
                return false;
            }

            // With equal counts, any key of x that is absent from y means the key sets differ; the
            // differences in both directions are logged before returning false.
            if (xReducedKeys.Any(k => !yReducedKeys.Contains(k)))
            {
                var keysInXnotY = xReducedKeys.Where(k => !yReducedKeys.Contains(k)).ToArray();
                var keysInYnotX = yReducedKeys.Where(k => !xReducedKeys.Contains(k)).ToArray();
                HashEqualityComparerEventSource.Instance.KeyCountMismatch(string.Join(", ", keysInXnotY), string.Join(", ", keysInYnotX));
                return false;
            }

            // At this point every reduced key of x was found among y's reduced keys, so each key
            // is looked up in both dictionaries.
            foreach (var k in xReducedKeys)
            {
                var xHash = this.GetFileHash(x[k]);
                var yHash = this.GetFileHash(y[k]);

                // A value with no extractable hash bytes on either side counts as a difference,
                // not as a match.
                if (xHash == null || yHash == null)
                {
                    HashEqualityComparerEventSource.Instance.HashNotFound(k.ToString());
                    return false;
                }

                // Hashes must match byte for byte; when they differ, both are logged as Base64.
                if (!xHash.SequenceEqual(yHash))
                {
                    HashEqualityComparerEventSource.Instance.HashMismatch(k.ToString(), Convert.ToBase64String(xHash), Convert.ToBase64String(yHash));
                    return false;
                }
            }

            return true;
        }

        protected abstract byte[]? GetFileHash(TValue entry);

        /// <summary>
        /// A null dictionary hashes to 0; otherwise the dictionary object's own hash code is
        /// returned rather than one derived from its keys or hashes.
        /// </summary>
        public int GetHashCode(IReadOnlyDictionary<TKey, TValue> obj)
        {
            if (obj == null)
            {
                return 0;
            }

            return obj.GetHashCode();
        }
    }
}
