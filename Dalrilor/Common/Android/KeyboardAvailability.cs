/*
 * Keyboard availability codes of a resource configuration; Any (0) means unspecified.
 */
namespace Dalrilor.Common.Android
{
    public enum KeyboardAvailability
    {
        Any = 0,
        KeysExposed = 1,
        KeysHidden = 2,
        KeysSoft = 3,
    }
}
