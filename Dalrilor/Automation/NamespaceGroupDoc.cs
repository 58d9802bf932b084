/*
 * Declares an empty internal class in the Dalrilor.Automation namespace.
 */
namespace Dalrilor.Automation
{
    internal class NamespaceGroupDoc
    {
    }
}
