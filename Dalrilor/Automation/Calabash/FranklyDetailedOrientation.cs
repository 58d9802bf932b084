/*
 * Four detailed device orientations, each paired through EnumMember with the snake_case string it
 * is serialized as, such as landscape_left.
 */
using System.Runtime.Serialization;

namespace Dalrilor.Automation.Calabash
{
    internal enum FranklyDetailedOrientation
    {
        [EnumMember(Value = "landscape_left")]
        LandscapeLeft, // Landscape left
        [EnumMember(Value = "landscape_right")]
        LandscapeRight, // Landscape right
        [EnumMember(Value = "portrait")]
        Portrait, // Portrait
        [EnumMember(Value = "portrait_upside_down")]
        PortraitUpsideDown // Portrait upside down
    }
}
