using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides extension methods for the <see cref="WaitHandle"/> class.
    /// </summary>
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// Waits asynchronously until a wait handle is signalled, or the wait is cancelled.
        /// </summary>
        /// <param name="handle">The handle to wait for.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which ends the wait.</param>
        /// <returns>
        /// A task which returns <see langword="true"/> when the handle was signalled, and
        /// <see langword="false"/> when the wait was cancelled first. It does not throw on cancellation.
        /// </returns>
        public static async Task<bool> WaitOneAsync(this WaitHandle handle, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => completion.TrySetResult(true), null, Timeout.Infinite, true);

            try
            {
                using (cancellationToken.Register(() => completion.TrySetResult(false)))
                {
                    return await completion.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                registration.Unregister(null);
            }
        }
    }
}
