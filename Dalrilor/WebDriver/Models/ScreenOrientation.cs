/*
 * Screen orientations, which the StringEnumConverter writes to and reads from JSON as the strings
 * LANDSCAPE and PORTRAIT rather than as numbers.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ScreenOrientation
    {
        [EnumMember(Value = "LANDSCAPE")]
        Landscape = 2,

        [EnumMember(Value = "PORTRAIT")]
        Portrait = 1,
    }
}
