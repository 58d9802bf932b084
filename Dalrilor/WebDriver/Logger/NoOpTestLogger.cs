/*
 * Implements the test logger contract without recording anything, so a session can run with no
 * database. Every member does nothing or returns a fixed value, except that a device log client
 * handed in is disposed.
 */
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System;
using System.Threading.Tasks;

namespace Dalrilor.WebDriver.Logger
{
    /// <summary>
    /// Does not log test results.
    /// </summary>
    public class NoOpTestLogger : ITestLogger
    {
        /// <summary>
        /// Returning false makes LogAction skip invoking the screenshot callback.
        /// </summary>
        public bool SupportsScreenshots => false;

        public void SessionRuntimeException(Guid sessionId, Exception ex)
        {
        }

        public void SetDeviceLogClient(IDeviceLogClient deviceLogClient)
        {
            // Nothing here keeps or subscribes to the client, so it is released at once.
            deviceLogClient?.Dispose();
        }

        public int SessionCreating(App app, IDevice device)
        {
            return -1;
        }

        public void AddSessionGuid(int testLogId, Guid id)
        {
        }

        public Task LogMessage(Guid sessionId, string message, string widget, bool success, DateTime timeStamp, TimeSpan duration, Task<byte[]> screenshot)
        {
            // An already completed task lets awaiting callers continue immediately.
            return Task.FromResult(true);
        }

        public void SessionCompleted(Guid sessionId)
        {
        }

        public void Dispose()
        {
        }
    }
}
