namespace Dalrilor.WebDriver.Backend
{
    /// <summary>
    /// Specifies the outcome of a test run.
    /// </summary>
    public enum TestOutcome
    {
        /// <summary>
        /// The test result is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The test was aborted by the user.
        /// </summary>
        Aborted = 1,

        /// <summary>
        /// The test failed to run due to an error.
        /// </summary>
        Error = 2,

        /// <summary>
        /// The test has failed.
        /// </summary>
        Failed = 3,

        /// <summary>
        /// A definitive verdict for the test could not be reached.
        /// </summary>
        Inconclusive = 4,

        /// <summary>
        /// The test is in progress.
        /// </summary>
        InProgress = 5,

        /// <summary>
        /// The test has passed.
        /// </summary>
        Passed = 6,

        /// <summary>
        /// The test timed out.
        /// </summary>
        Timeout = 7,

        /// <summary>
        /// The test was skipped. This is used for tests in the test run whose parent was not considered for execution.
        /// </summary>
        Skipped = 8
    }
}
