/*
 * Compares maps of APK entry names to hashes, as IsSamePackageResigned does with the results of
 * GetEntriesAndHashes.
 */
using DamienG.Security.Cryptography;
using Dalrilor.Common.Android;
using Dalrilor.Common.Zip;
using Dalrilor.iOS.CodeSigning;
using System.Security.Cryptography;

namespace Dalrilor.Automation.Calabash.Android
{
    internal class ApkHashEqualityComparer : HashEqualityComparer<string, byte[]>
    {
        protected override byte[] GetFileHash(byte[] entry)
        {
            // Returned unchanged because each value already is the entry's hash.
            return entry;
        }
    }
}
