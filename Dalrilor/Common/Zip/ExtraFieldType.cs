using System;

namespace Dalrilor.Common.Zip
{
    internal enum ExtraFieldType : ushort
    {
        /// <summary>
        /// The values are the two-byte header IDs that zip extra fields carry.
        /// </summary>
        ExtendedTimestamp = 0x5455, // See https://libzip.org/specifications/extrafld.txt
        Unix = 0x5855, // Info-ZIP Unix Extra Field
        Unix2 = 0x7855, // Info-ZIP Unix Extra Field Type 2 (UIDS/GIDS)
        Unix3 = 0x7875, // Info-ZIP Unix Extra Field Type 3 (UIDS/GIDS)
    }
}
