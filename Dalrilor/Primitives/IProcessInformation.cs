namespace Dalrilor.Primitives
{
    /// <summary>
    /// What a test server reports about the application process it runs in; each test server
    /// has its own form.
    /// </summary>
    public interface IProcessInformation
    {
    }
}
