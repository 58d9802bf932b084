/*
 * Density bucket codes 0–8, ordinals rather than dots-per-inch values; TVDpi comes after NoDpi.
 */
namespace Dalrilor.Common.Android
{
    public enum ScreenPixelDensity
    {
        Any = 0,
        LDpi = 1,
        MDpi = 2,
        HDpi = 3,
        XHDpi = 4,
        XXHdpi = 5,
        XXXHdpi = 6,
        NoDpi = 7,
        TVDpi = 8,
    }
}
