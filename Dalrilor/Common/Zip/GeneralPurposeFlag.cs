/*
 * Bit flags of a zip entry's general purpose field.
 */
using System;

namespace Dalrilor.Common.Zip
{
    [Flags]
    internal enum GeneralPurposeFlag : ushort
    {
        None = 0,

        Encrypted = 0x1 << 0,
        SlidingDictionary8K = 0x1 << 1,
        ThreeSannonFanoTress = 0x1 << 2,

        /// <summary>
        /// These values and EOSMarker overlap the bits above: MaximumCompression and EOSMarker both
        /// equal Encrypted (0x1), so a flag test cannot tell them apart.
        /// </summary>
        NormalCompression = 0x0,
        MaximumCompression = 0x1,
        FastCompression = 0x2,
        SuperFastCompression = 0x3,

        EOSMarker = 0x1,
        CrcAndSizeZeroInLocalFileHeader = 0x1 << 3,

        CompressedPatchedData = 0x1 << 5,
        StrongEncryption = 0x1 << 6,

        LanguageEncodingFlag = 0x1 << 11,

        LocalHeaderMasked = 0x1 << 13
    }
}
