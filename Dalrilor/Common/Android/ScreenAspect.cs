/*
 * Long-screen codes in bits 4 and 5 (NotLong 0x10, Long 0x20); Any (0) means unspecified.
 */
namespace Dalrilor.Common.Android
{
    public enum ScreenAspect
    {
        Any = 0,
        Long = 32,
        NotLong = 16,
    }
}
