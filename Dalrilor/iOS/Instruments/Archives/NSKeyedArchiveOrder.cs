/*
 * Picks a serialization order for keyed archives: Default is 0 and Vato is 1.
 */
namespace Dalrilor.iOS.Instruments.Archives
{
    public enum NSKeyedArchiveOrder
    {
        Default = 0,

        Vato = 1
    }
}
