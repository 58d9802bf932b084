/*
 * Power-of-two motion event button bits, so one state value can combine several.
 */
namespace Dalrilor.Common.Android
{
    public enum MotionEventButtons : int
    {
        PRIMARY = 1,
        SECONDARY = 2,
        TERTIARY = 4,
        BACK = 8,
        FORWARD = 16,
        STYLUS_PRIMARY = 32,
        STYLUS_SECONDARY = 64,
    }
}
