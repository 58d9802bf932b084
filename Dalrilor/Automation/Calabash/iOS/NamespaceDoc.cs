/*
 * Declares an empty class with no members in this namespace.
 */
namespace Dalrilor.Automation.Calabash.iOS
{
    /// <summary>
    /// No access modifier, so it is internal to its assembly.
    /// </summary>
    class NamespaceDoc
    {
    }
}
