/*
 * Non-touch navigation method codes of a resource configuration; Any (0) means unspecified.
 */
namespace Dalrilor.Common.Android
{
    public enum NonTouchNavigationMethod
    {
        Any = 0,
        NoNav = 1,
        DPad = 2,
        Trackball = 3,
        Wheel = 4,
    }
}
