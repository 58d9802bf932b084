/*
 * Three explicit int codes distinguish compressed, uncompressed and end blocks; the type is
 * internal.
 */
namespace Dalrilor.iOS.Instruments.Dtx
{
    enum TraceV3BlockType : int
    {
        Compressed = 825521762,
        Uncompressed = 758412898,
        End = 607417954
    }
}
