using DamienG.Security.Cryptography;
using Dalrilor.Common.Android;
using Dalrilor.Common.Zip;
using Dalrilor.iOS.CodeSigning;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Dalrilor.Automation.Calabash.Android
{
    internal class ApkSignatureHashEqualityComparer : IEqualityComparer<ApkPackage>
    {
        public List<string> IgnoredItems { get; } = new List<string>();

        /// <summary>
        /// Compares the digest entries in the signature files of two <see cref="ApkPackage"/>
        /// objects.
        /// </summary>
        /// <remarks>Entries that are in the list of ignored entries are skipped.</remarks>
        /// <param name="xPackage">The first APK package.</param>
        /// <param name="yPackage">The second APK package</param>
        /// <returns>A value indicating whether the two entries contain the same files (based on name) and the same files
        /// (based on the digest or the checksum of their contents).</returns>
        public bool Equals(ApkPackage xPackage, ApkPackage yPackage)
        {
            if (xPackage == null)
            {
                throw new ArgumentNullException(nameof(xPackage));
            }

            if (yPackage == null)
            {
                throw new ArgumentNullException(nameof(yPackage));
            }

            // Both packages must have a signature file. The shown caller only reaches this
            // comparer when both do.
            var xDict = xPackage.SignatureFile.DigestEntries;
            var yDict = yPackage.SignatureFile.DigestEntries;

            // Ignored names, META-INF files and directory entries are dropped. Re-signing rewrites
            // META-INF, and directories carry no content.
            var xReducedKeys = xDict.Keys.Except(this.IgnoredItems).ToArray();
            var yReducedKeys = yDict.Keys.Except(this.IgnoredItems).ToArray();

            // Remove entries in META-INF
            xReducedKeys = xReducedKeys.Where(x => !x.StartsWith("META-INF/", StringComparison.OrdinalIgnoreCase)).ToArray();
            yReducedKeys = yReducedKeys.Where(y => !y.StartsWith("META-INF/", StringComparison.OrdinalIgnoreCase)).ToArray();

            // Remove directories
            xReducedKeys = xReducedKeys.Where(x => !x.EndsWith("/", StringComparison.OrdinalIgnoreCase)).ToArray();
            yReducedKeys = yReducedKeys.Where(y => !y.EndsWith("/", StringComparison.OrdinalIgnoreCase)).ToArray();

            // The key count must be the same...
            var xFiles = xPackage.GetEntries().ToList();
            // Digest entries may name files that are not in the archive, so only names present in
            // each package are compared.
            var yFiles = yPackage.GetEntries().ToList();

            // Filter to files which exist in the package.
            xReducedKeys = xReducedKeys.Where(x => xFiles.Contains(x)).ToArray();
            yReducedKeys = yReducedKeys.Where(y => yFiles.Contains(y)).ToArray();

            // Counts are taken after all filters. With equal counts, the one-way membership check
            // below is enough, because the key sets hold no duplicates.
            if (xReducedKeys.Length != yReducedKeys.Length)
            {
                HashEqualityComparerEventSource.Instance.KeyCountMismatchCount(xReducedKeys.Length, yReducedKeys.Length);
                return false;
            }

            // ... and the keys must be the same
            if (xReducedKeys.Any(k => !yReducedKeys.Contains(k)))
            {
                var xDifference = xReducedKeys
                    .Where(k => !yReducedKeys.Contains(k))
                    .ToArray();

                var yDifference = yReducedKeys
                    .Where(k => !xReducedKeys.Contains(k))
                    .ToArray();

                HashEqualityComparerEventSource.Instance.KeyCountMismatch(string.Join(", ", xDifference), string.Join(", ", yDifference));

                return false;
            }

            // ... but not necessarily the values
            // Verify first whether the files entirely match - i.e. if the file name and hash of the original file contents match.
            // This is faster than loading the file in its entirety and then comparing the file content.
            foreach (string entry in xReducedKeys)
            {
                // A digest mismatch alone is not decisive. The entry is re-read uncompressed and
                // compared by CRC-32, so only a content difference returns false.
                if (!xDict[entry].SequenceEqual(yDict[entry]))
                {
                    // The hashes of the extracted (binary) files are different. This can mean the binary files are actually different,
                    // or because the re-signing caused the APK file to change. Load the entire contents of the ZIP file manually
                    // and verify whether the content is actually different.
                    if (!this.IsEntryEqual(xPackage, yPackage, entry))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public int GetHashCode(ApkPackage obj)
        {
            return obj.GetHashCode();
        }

        /// <summary>
        /// Compares the uncompressed contents of one entry in both packages by CRC-32 rather than
        /// byte by byte. The entry must exist in both packages.
        /// </summary>
        private bool IsEntryEqual(ApkPackage xPackage, ApkPackage yPackage, string entry)
        {
            Crc32 crc32 = new Crc32();

            using (Stream xStream = xPackage.GetEntryStream(entry, EntryOpenOptions.Uncompress))
            using (Stream yStream = yPackage.GetEntryStream(entry, EntryOpenOptions.Uncompress))
            {
                byte[] xHash = crc32.ComputeHash(xStream);
                byte[] yHash = crc32.ComputeHash(yStream);

                return xHash.SequenceEqual(yHash);
            }
        }
    }
}
