namespace Dalrilor.Automation.Properties
{
    /// <summary>
    /// Holds the message texts of the automation library.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Gets the message of a request the test server answered with an error; <c>{0}</c> is the reason, <c>{1}</c> the details.
        /// </summary>
        internal static string FranklyRequestFailed => "The test server could not complete the request: {0} {1}";
    }
}
