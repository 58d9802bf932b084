/*
 * Declares an empty internal class in this namespace, with no members or behaviour.
 */
using System.Runtime.CompilerServices;

namespace Dalrilor.Automation.Calabash
{
    [CompilerGenerated]
    internal class NamespaceGroupDoc
    {
    }
}
