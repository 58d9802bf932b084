/*
 * Coarse orientation, landscape or portrait, serialized as lowercase EnumMember strings.
 */
using System.Runtime.Serialization;

namespace Dalrilor.Automation.Calabash
{
    internal enum FranklyOrientation
    {
        [EnumMember(Value = "landscape")]
        Landscape,
        [EnumMember(Value = "portrait")]
        Portrait
    }
}
