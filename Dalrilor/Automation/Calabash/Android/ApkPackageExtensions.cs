using Dalrilor.Common.Android;
using Dalrilor.Common.Android.Dex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Dalrilor.Automation.Calabash.Android
{
    internal static class ApkPackageExtensions
    {
        /// <summary>
        /// Looks for a Cordova class among the DEX type identifiers. The class data stream is
        /// disposed afterwards.
        /// </summary>
        public static bool ContainsCordova(this ApkPackage package)
        {
            using (var data = package.DexClasses)
            {
                DexReader reader = new DexReader(data);

                // Order matters: type identifiers are indexes into the string table, so the
                // strings must be read before them.
                reader.ReadHeader();
                reader.ReadStrings();
                reader.ReadTypeIdentifiers();

                // DEX type descriptors use the L...; form with slashes, not the dotted class name.
                return reader.TypeIdentifiers.Contains("Lorg/apache/cordova/CordovaChromeClient;");
            }
        }

        /// <summary>
        /// Throws ArgumentNullException when either package is null. Unless ignoreManifest is set,
        /// any manifest difference other than the maps API key also returns false.
        /// </summary>
        public static bool IsSamePackageResigned(this ApkPackage package, ApkPackage other, bool ignoreManifest)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }


            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // We need to account for some scenarios here:
            // The 'other' package:
            //  (1) may or may not have APK signatures (META-INF/MANIFEST.MF).
            //
            //      If there is no APK signature,
            //      then we check if the entries are identical. This scenario occurs when
            //      (re)installing an app built using Gradle.
            //
            // The current package which is installed in the app:
            // (1) may be the same we've deployed previously
            // (2) or it may be resigned, if we've updated the test binaries on the test device 
            //     but we did not regenerate the app.
            //     in that case, we should check if the entries are the same we've deployed

            SignatureFile signatureFile = package.SignatureFile;
            SignatureFile otherSignatureFile = other.SignatureFile;

            // Implicitly ignore some commonly modified files.
            List<string> ignoredEntries = new List<string>() { "AndroidManifest.xml" };
            // The manifest is left out of the entry comparison because it is compared on its own
            // through IsSameManifest, unless ignoreManifest is set.
            ignoredEntries.AddRange(ArtHook.ArtHookEntries);

            // One of the packages does not have a signature file. If this occurs, the user may not have
            // app signing configured on their Android app. In that case, compare the hashes of the entries.
            if (otherSignatureFile == null || signatureFile == null)
            {
                ApkHashEqualityComparer comparer = new ApkHashEqualityComparer();
                comparer.IgnoredItems.AddRange(ignoredEntries);

                if (!ignoreManifest && !IsSameManifest(package.ManifestXml, other.ManifestXml))
                {
                    return false;
                }

                var dict = package.GetEntriesAndHashes();
                var otherDict = other.GetEntriesAndHashes();

                return comparer.Equals(dict, otherDict);
            }

            // The packages are built with a v1 signature. Use the ApkSignatureHashEqualityComparer
            // to compare digest entries

            ApkSignatureHashEqualityComparer entryComparer = new ApkSignatureHashEqualityComparer();
            entryComparer.IgnoredItems.AddRange(ignoredEntries);

            if (!ignoreManifest && !IsSameManifest(package.ManifestXml, other.ManifestXml))
            {
                return false;
            }

            return entryComparer.Equals(package, other);
        }

        /// <summary>
        /// Two null documents count as equal, and exactly one null counts as different. The API key
        /// is blanked in both documents passed in, so they are changed in place before the deep
        /// comparison.
        /// </summary>
        public static bool IsSameManifest(XDocument packageManifest, XDocument otherManifest)
        {
            if (packageManifest == null && otherManifest == null)
            {
                return true;
            }

            if (packageManifest == null || otherManifest == null)
            {
                return false;
            }

            // Remove any API key, because it may be template string.
            GoogleApiKey.SetGeoApiKey(packageManifest, String.Empty);
            GoogleApiKey.SetGeoApiKey(otherManifest, String.Empty);

            return XNode.DeepEquals(packageManifest, otherManifest);
        }
    }
}
