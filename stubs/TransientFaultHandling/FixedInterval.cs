// Stand-in for Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling: the retry strategy with
// a fixed number of retries and a fixed wait between them.
namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    using System;

    /// <summary>
    /// A fixed number of retries, each after the same wait.
    /// </summary>
    public class FixedInterval
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedInterval"/> class.
        /// </summary>
        /// <param name="retryCount">
        /// The number of retries after the first try.
        /// </param>
        /// <param name="retryInterval">
        /// The wait before each retry.
        /// </param>
        public FixedInterval(int retryCount, TimeSpan retryInterval)
        {
            if (retryCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(retryCount));
            }

            if (retryInterval < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(retryInterval));
            }

            this.RetryCount = retryCount;
            this.RetryInterval = retryInterval;
        }

        /// <summary>
        /// Gets the number of retries after the first try.
        /// </summary>
        public int RetryCount { get; private set; }

        /// <summary>
        /// Gets the wait before each retry.
        /// </summary>
        public TimeSpan RetryInterval { get; private set; }
    }
}
