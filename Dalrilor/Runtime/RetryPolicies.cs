using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Defines the retry policies used by various Dalrilor.Runtime metods.
    /// </summary>
    public static class RetryPolicies
    {
        private static RetryPolicy defaultPolicy;

        /// <summary>
        /// Gets the default <see cref="RetryPolicy"/>.
        /// </summary>
        public static RetryPolicy Default
        {
            get
            {
                if (defaultPolicy == null)
                {
                    // Up to 3 retries after the first try, 100 ms apart. Only errors the HTTP
                    // detection strategy treats as transient are retried, so the worst case adds
                    // about 300 ms of waiting.
                    defaultPolicy = new RetryPolicy<HttpTransientErrorDetectionStrategy>(new FixedInterval(3, TimeSpan.FromMilliseconds(100)));
                }

                return defaultPolicy;
            }
        }
    }
}
