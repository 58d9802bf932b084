/*
 * Maps a screen density value to dots per inch so that densities can be compared numerically.
 */
namespace Dalrilor.Common.Android
{
    internal static class ScreenPixelDensityExtensions
    {
        public static int GetDpi(this ScreenPixelDensity density)
        {
            switch (density)
            {
                case ScreenPixelDensity.LDpi:
                    return 120;
                case ScreenPixelDensity.MDpi:
                    return 160;
                case ScreenPixelDensity.HDpi:
                    return 240;
                case ScreenPixelDensity.XHDpi:
                    return 320;
                case ScreenPixelDensity.XXHdpi:
                    return 480;
                case ScreenPixelDensity.XXXHdpi:
                    return 640;
                case ScreenPixelDensity.TVDpi:
                    return 213;
                // Any, and every value not listed above, returns 0, which therefore sorts below
                // all the real densities.
                case ScreenPixelDensity.Any:
                default:
                    return 0;
            }
        }
    }
}
