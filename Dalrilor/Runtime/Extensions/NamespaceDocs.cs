namespace Dalrilor.Runtime.Extensions
{
    /// <summary>
    /// Exists so that this namespace, which files import, is declared.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}

namespace Dalrilor.Runtime.Mouse
{
    /// <summary>
    /// Exists so that this namespace, which files import, is declared.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}

namespace Dalrilor.Runtime.Exceptions
{
    /// <summary>
    /// Exists so that this namespace, which files import, is declared.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
