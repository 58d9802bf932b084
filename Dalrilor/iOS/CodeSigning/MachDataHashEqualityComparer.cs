/*
 * Specializes the hash comparer for byte arrays keyed by CPU architecture, using each array as its
 * own hash.
 */
using Dalrilor.iOS.Mach;

namespace Dalrilor.iOS.CodeSigning
{
    internal class MachDataHashEqualityComparer : HashEqualityComparer<ICpuArchitecture, byte[]>
    {
        protected override byte[] GetFileHash(byte[] entry)
        {
            return entry;
        }
    }
}
