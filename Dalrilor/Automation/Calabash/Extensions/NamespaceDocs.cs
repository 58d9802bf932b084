namespace Dalrilor.Automation.Calabash.Extensions
{
    /// <summary>
    /// Exists so that this namespace, which files import, is declared.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
