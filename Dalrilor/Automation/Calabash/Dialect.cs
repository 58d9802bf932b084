/*
 * Lists the two dialect values that IFranklyDriver exposes as a settable property.
 */
namespace Dalrilor.Automation.Calabash
{
    public enum Dialect
    {
        Frank,
        Calabash
    }
}
