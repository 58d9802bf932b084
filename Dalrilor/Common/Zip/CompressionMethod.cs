using System;

namespace Dalrilor.Common.Zip
{
    public enum CompressionMethod : Int16
    {
        /// <summary>
        /// The file is stored (no compression)
        /// </summary>
        NoCompression = 0,

        /// <summary>
        /// The file is Shrunk
        /// </summary>
        Shrunk = 1,

        // The file is Reduced with compression factor 1
        Recude1 = 2,

        // The file is Reduced with compression factor 2
        Reduce2 = 3,

        // The file is Reduced with compression factor 3
        Reduce3 = 4,

        /// <summary>
        /// The name keeps the same spelling as Recude1, so renaming it would break callers.
        /// </summary>
        Recude4 = 5, // - The file is Reduced with compression factor 4
        Implode = 6, // - The file is Imploded
//7 - Reserved for Tokenizing compression algorithm
Deflate = 8, // - The file is Deflated
/// <summary>
/// Values 7, 11, 13 and 15 to 17 are reserved and have no member, so a cast from raw data may
/// produce an undefined value.
/// </summary>
Deflate64 = 9, // - Enhanced Deflating using Deflate64(tm)
PkWareImploding = 10, //- PKWARE Data Compression Library Imploding(old IBM TERSE)
//11 - Reserved by PKWARE
Bzip2 = 12, // - File is compressed using BZIP2 algorithm
//13 - Reserved by PKWARE
Lzma = 14, // - LZMA
//15 - Reserved by PKWARE
//16 - Reserved by PKWARE
//17 - Reserved by PKWARE
IbmTerse = 18, //- File is compressed using IBM TERSE (new)
IbmLz77 = 19, //- IBM LZ77 z Architecture (PFS)
/// <summary>
/// These values jump from 19 to 97, so code must not assume the range is contiguous.
/// </summary>
WavPack = 97, //- WavPack compressed data
PPMd = 98, //- PPMd version I, Rev 1
    }
}
