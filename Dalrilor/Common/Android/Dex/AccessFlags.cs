using System;

namespace Dalrilor.Common.Android.Dex
{
    [Flags]
    public enum AccessFlags : uint
    {
        Public = 0x0001,
        Private = 0x0002,
        Protected = 0x0004,
        Static = 0x0008,
        Final = 0x0010,
        Synchronized = 0x0020,
        // Note that there are two possible meanings for this flag.
        Volatile = 0x0040,
        /// <summary>
        /// Shares 0x0040 with Volatile, so ToString may print either name; test the bit.
        /// </summary>
        Bridge = 0x0040,
        // Note that there are two possible meanings for this flag.
        Transient = 0x0080,
        Varargs = 0x0080,
        Native = 0x0100,
        Interface = 0x0200,
        Abstract = 0x0400,
        Strict = 0x0800,
        Synthetic = 0x1000,
        Annotation = 0x2000,
        Enum = 0x4000,
        /// <summary>
        /// Constructor and DeclaredSynchronized lie above 16 bits, which the uint backing holds.
        /// </summary>
        Constructor = 0x010000,
        DeclaredSynchronized = 0x20000,
    }
}
