namespace Dalrilor.Common.Messaging
{
    /// <summary>
    /// Exists so that this namespace, which files import, is declared.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
