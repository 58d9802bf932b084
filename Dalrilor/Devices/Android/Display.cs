/*
 * Plain data holder for a display's id, its initial and current bounds, and its rotation.
 */
using Dalrilor.Primitives;
using System.Drawing;

namespace Dalrilor.Devices.Android
{
    public class Display
    {
        public string DisplayId { get; set; }

        public Rectangle InitialSize { get; set; }

        public Rectangle CurrentSize { get; set; }

        public DeviceRotation Rotation { get; set; }
    }
}
