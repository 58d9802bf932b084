using System;
using System.IO;
using System.Security.Cryptography;

namespace Dalrilor.Runtime.Android
{
    /// <summary>
    /// Hash strings produced here are uppercase hex without separators, so comparisons against them
    /// should ignore case.
    /// </summary>
    public static class ApkTools
    {
        /// <summary>
        /// Verifies the MD5 hash of an Android application package (<c>.apk</c> file).
        /// </summary>
        /// <param name="apkPath">The path to the <c>.apk</c> file.</param>
        /// <param name="hash">The MD5 hash to verify.</param>
        /// <returns>A value which indicates whether the hash is correct.</returns>
        public static bool VerifyMD5Hash(string apkPath, string hash)
        {
            // The comparison ignores case, so a lowercase hash from another tool still verifies
            // against the uppercase result.
            return string.Equals(MD5Hash(apkPath), hash, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets an MD5 hash of an Android application package (<c>.apk</c> file).
        /// </summary>
        /// <param name="apkPath">The path to the <c>.apk</c> file.</param>
        /// <returns>A string representing the MD5 hash of the <c>.apk</c> file.</returns>
        public static string MD5Hash(string apkPath)
        {
            // The algorithm instance created here is not disposed after hashing.
            return GetHash(MD5.Create(), apkPath);
        }

        /// <summary>
        /// Gets an SHA1 hash of an Android application package (<c>.apk</c> file).
        /// </summary>
        /// <param name="apkPath">The path to the <c>.apk</c> file.</param>
        /// <returns>A string representing the SHA1 hash of the <c>.apk</c> file.</returns>
        public static string Sha1Hash(string apkPath)
        {
            return GetHash(SHA1.Create(), apkPath);
        }

        /// <summary>
        /// Gets the hash of an Android application package (<c>.apk</c> file).
        /// </summary>
        /// <param name="algorithm">The hashing algorithm to use.</param>
        /// <param name="apkPath">The path to the <c>.apk</c> file.</param>
        /// <returns>A string representing the hash of the <c>.apk</c> file.</returns>
        public static string GetHash(System.Security.Cryptography.HashAlgorithm algorithm, string apkPath)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }

            // A missing file or null path is reported as an argument error rather than a
            // file-not-found error.
            if (!File.Exists(apkPath))
            {
                throw new ArgumentException("apkPath");
            }

            string hash;

            using (var stream = File.OpenRead(apkPath))
            {
                // BitConverter yields pairs like "0A-1B"; removing the dashes gives "0A1B", two
                // uppercase hex digits per byte, so MD5 gives 32 characters and SHA1 gives 40.
                hash = BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", string.Empty);
            }

            return hash;
        }
    }
}
