using System.Runtime.CompilerServices;

namespace Dalrilor.Automation.Calabash
{
    /// <summary>
    /// The Frank namespace provides classes that allow you to add
    /// Frankly predicates and gestures to your code.
    /// </summary>
    [CompilerGenerated]
    internal class NamespaceDoc
    {
    }
}
