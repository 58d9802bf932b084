/*
 * Minimum zip versions needed for a feature, stored as major times ten plus minor, so 45 means
 * 4.5.
 */
using System;

namespace Dalrilor.Common.Zip
{
    [Flags]
    internal enum VersionNeeded : ushort
    {
        Default = 10,
        VolumeLabel = 11,
        /// <summary>
        /// Several names share one value, so turning 20 back into a name gives only one of Folder,
        /// Deflate or PkwareEncryption.
        /// </summary>
        Folder = 20,
        Deflate = 20,
        PkwareEncryption = 20,
        Deflate64 = 21,
        PkwareDclImplode = 25,
        PatchDataSet = 27,
        Zip64 = 45,
        Bzip2 = 46,
        DES = 50,
        TripleDES = 50,
        RC2_Original = 50,
        RC4 = 50,
        AES = 51,
        RC2_Corrected = 51,
        RC2_64 = 52,
        NonOaepKeyWrapping = 61,
        CentralDirectoryEncryption = 62,
        LZMA = 63,
        PPMdPlus = 63,
        Blowfish = 63,
        Twofish = 63
    }
}
