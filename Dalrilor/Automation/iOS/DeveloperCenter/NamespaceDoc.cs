namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// The <see cref="Dalrilor.Automation.iOS.DeveloperCenter"/> namespace contains the business logic
    /// to communicate with Apple's Developer Center. 
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    class NamespaceDoc
    {
    }
}
