namespace Dalrilor.Automation.Calabash.Android
{
    /// <summary>
    /// Provides access to the Calabash for Android on-device automation API.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
