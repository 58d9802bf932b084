/*
 * Hashes several byte arrays as if they were one. The arrays are concatenated in argument order,
 * so the result equals the SHA-1 of the joined bytes.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Dalrilor.Common.Android
{
    internal static class ShaExtensions
    {
        public static byte[] ComputeHash(this SHA1 sha, params byte[][] data)
        {
            List<byte> allData = new List<byte>();

            foreach (var item in data)
            {
                allData.AddRange(item);
            }

            return sha.ComputeHash(allData.ToArray());
        }
    }
}
