/*
 * Defines two device support levels, with None as the default zero value.
 */
namespace Dalrilor.Runtime.Android
{
    public enum DeviceSupportLevel
    {
        None = 0,

        Specific = 1,
    }
}
