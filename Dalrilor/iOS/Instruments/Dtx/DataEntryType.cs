/*
 * Explicit uint codes 2, 3 and 6 tag plist, 32-bit and 64-bit entries.
 */
namespace Dalrilor.iOS.Instruments.Dtx
{
    public enum DataEntryType : uint
    {
        Plist = 2,

        UInt32 = 3,

        UInt64 = 6
    }
}
