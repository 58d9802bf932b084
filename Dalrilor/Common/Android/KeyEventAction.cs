/*
 * Key event action codes, one byte wide, numbered like Android's AKEY_EVENT_ACTION values.
 */
namespace Dalrilor.Common.Android
{
    public enum KeyEventAction : byte
    {
        DOWN = 0,
        UP = 1,
        AKEY_EVENT_ACTION_MULTIPLE = 2,
    }
}
