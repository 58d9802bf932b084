using Microsoft.Extensions.Logging;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// Provides methods which set up the event sources of the I/O, process and licence helpers.
    /// </summary>
    public static class IOEventSources
    {
        /// <summary>
        /// Registers a logging factory with the event sources of the I/O, process and licence helpers.
        /// </summary>
        /// <param name="loggerFactory">
        /// A <see cref="ILoggerFactory"/> which is used to log messages.
        /// </param>
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
            {
                throw new System.ArgumentNullException(nameof(loggerFactory));
            }

            BinaryReaderEventSource.Instance.Logger = loggerFactory.CreateLogger<BinaryReaderEventSource>();
            ProcessExecutorEventSource.Instance.Logger = loggerFactory.CreateLogger<ProcessExecutorEventSource>();
            LicenseEventSource.Instance.Logger = loggerFactory.CreateLogger<LicenseEventSource>();
        }
    }
}
