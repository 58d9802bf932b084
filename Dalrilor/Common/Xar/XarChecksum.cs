/*
 * Checksum algorithm codes that a xar header stores for its table of contents.
 */
namespace Dalrilor.Common.Xar
{
    enum XarChecksum : uint
    {
        None = 0,
        Sha1 = 1,
        MD5 = 2,
        Other = 3
    }
}
