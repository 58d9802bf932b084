/*
 * Reads screen size and scale from a property list; MobileDevice.GetResolution builds its
 * Rectangle from ScreenWidth and ScreenHeight of the com.apple.mobile.iTunes domain.
 */
using Dalrilor.iOS.Apps;

namespace Dalrilor.Devices.iOS
{
    internal class iTunesPropertyList : PropertyList
    {
        public iTunesPropertyList(string xml)
            : base(xml)
        {
        }

        public int ScreenHeight { get => this.GetInt32(nameof(ScreenHeight)); }

        public double ScreenScaleFactor { get => this.GetDouble(nameof(ScreenScaleFactor)); }

        public int ScreenWidth { get => this.GetInt32(nameof(ScreenWidth)); }
    }
}
