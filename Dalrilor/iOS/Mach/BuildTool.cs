/*
 * Names the tool in a Mach-O build-version tool entry, backed by uint.
 */
namespace Dalrilor.iOS.Mach
{
    public enum BuildTool : uint
    {
        Clang = 0x00000001,
        Swift = 0x00000002,
        Ld = 0x0000003,
    }
}
