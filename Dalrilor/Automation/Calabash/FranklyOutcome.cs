/*
 * Two outcome values, Success and Error, with no serialization attributes.
 */
namespace Dalrilor.Automation.Calabash
{
    internal enum FranklyOutcome
    {
        Success,
        Error
    }
}
