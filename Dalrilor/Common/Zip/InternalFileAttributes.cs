using System;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// Specifies the internal file attributes for zip archives.
    /// </summary>
    /// <remarks>
    /// <para>
    /// See 4.4.14 internal file attributes for zip archives
    /// </para>
    /// </remarks>
    [Flags]
    internal enum InternalFileAttributes : ushort
    {
        /// <summary>
        /// The values are bit masks for the two-byte internal attribute field.
        /// </summary>
        AsciiOrTextFile = 0x1,
        RecordLengthControlField = 0x2
    }
}
