using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// A client of a test server (the automation agent that runs on the device).
    /// </summary>
    public interface ITestServerClient
    {
        /// <summary>
        /// Determines whether the test server accepts commands.
        /// </summary>
        /// <param name="cancellationToken">A token to cancel the request.</param>
        /// <returns><see langword="true"/> if the test server is ready.</returns>
        Task<bool> IsReady(CancellationToken cancellationToken);

        /// <summary>
        /// Waits until the test server accepts commands.
        /// </summary>
        /// <param name="cancellationToken">A token to cancel the wait.</param>
        /// <param name="timeout">How long to wait at most, or <see langword="null"/> for the
        /// client's default.</param>
        /// <returns>A task that completes when the test server is ready.</returns>
        Task WaitForReady(CancellationToken cancellationToken, TimeSpan? timeout = default);
    }
}
