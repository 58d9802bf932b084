/*
 * Carries a device orientation that JSON reads and writes by enum member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    internal class OrientationChangeEvent
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public UIDeviceOrientation Orientation { get; set; }
    }
}
