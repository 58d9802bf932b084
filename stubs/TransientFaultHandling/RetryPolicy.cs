// Stand-in for Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling: the retry policy that
// runs an asynchronous action again while it fails with a transient exception.
namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs an action and, while it fails with an exception the detection strategy calls transient,
    /// waits and runs it again, up to the retry count of the strategy. The last exception is
    /// rethrown once the retries are used up or the exception is not transient.
    /// </summary>
    public class RetryPolicy
    {
        private readonly ITransientErrorDetectionStrategy errorDetectionStrategy;
        private readonly FixedInterval retryStrategy;

        /// <summary>
        /// Initializes a new instance of the <see cref="RetryPolicy"/> class.
        /// </summary>
        public RetryPolicy(ITransientErrorDetectionStrategy errorDetectionStrategy, FixedInterval retryStrategy)
        {
            if (errorDetectionStrategy == null)
            {
                throw new ArgumentNullException(nameof(errorDetectionStrategy));
            }

            if (retryStrategy == null)
            {
                throw new ArgumentNullException(nameof(retryStrategy));
            }

            this.errorDetectionStrategy = errorDetectionStrategy;
            this.retryStrategy = retryStrategy;
        }

        /// <summary>
        /// Runs <paramref name="taskFunc"/> with retries.
        /// </summary>
        public Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc)
        {
            return this.ExecuteAsync(taskFunc, CancellationToken.None);
        }

        /// <summary>
        /// Runs <paramref name="taskFunc"/> with retries. Cancellation stops the retries; an
        /// <see cref="OperationCanceledException"/> caused by it is not retried.
        /// </summary>
        public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc, CancellationToken cancellationToken)
        {
            if (taskFunc == null)
            {
                throw new ArgumentNullException(nameof(taskFunc));
            }

            for (int retry = 0; ; retry++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    return await taskFunc().ConfigureAwait(false);
                }
                catch (Exception ex) when (
                    retry < this.retryStrategy.RetryCount
                    && !cancellationToken.IsCancellationRequested
                    && this.errorDetectionStrategy.IsTransient(ex))
                {
                }

                await Task.Delay(this.retryStrategy.RetryInterval, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// A <see cref="RetryPolicy"/> whose detection strategy is a new <typeparamref name="T"/>.
    /// </summary>
    public class RetryPolicy<T> : RetryPolicy
        where T : ITransientErrorDetectionStrategy, new()
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RetryPolicy{T}"/> class.
        /// </summary>
        public RetryPolicy(FixedInterval retryStrategy)
            : base(new T(), retryStrategy)
        {
        }
    }
}
