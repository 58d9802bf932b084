namespace Dalrilor.Common.Runtime.Acr
{
    /// <summary>
    /// Exists so that this namespace, which files import, is declared.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}

namespace Dalrilor.Common.Runtime.Design.LogicalEventPropagation
{
    /// <summary>
    /// Exists so that this namespace, which files import, is declared.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
