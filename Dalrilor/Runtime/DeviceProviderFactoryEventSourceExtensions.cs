using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// This overload turns the exception into text with ToString, so the stack trace and inner
    /// exceptions are logged too.
    /// </summary>
    internal static class DeviceProviderFactoryEventSourceExtensions
    {
        /// <summary>
        /// Logs that creating a device provider failed.
        /// </summary>
        /// <param name="eventSource">
        /// The extended event source to which the method applies.
        /// </param>
        /// <param name="ex">
        /// A device provider creation failure exception.
        /// </param>
        public static void ProviderCreationFailed(this DeviceProviderFactoryEventSource eventSource, Exception ex)
        {
            if (eventSource == null)
            {
                throw new ArgumentNullException(nameof(eventSource));
            }

            // A null exception is silently ignored, and nothing is logged.
            if (ex == null)
            {
                return;
            }

            eventSource.ProviderCreationFailed(ex.ToString());
        }
    }
}
