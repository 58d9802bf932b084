/*
 * Keyboard type codes of a resource configuration; the member _12key holds the value 3.
 */
namespace Dalrilor.Common.Android
{
    public enum PrimaryTextInputMethod
    {
        Any = 0,
        NoKeys = 1,
        Qwerty = 2,
        _12key = 3,
    }
}
