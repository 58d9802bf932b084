using Microsoft.Extensions.Logging;
using Dalrilor.Common.Logging;

namespace Dalrilor.Common
{
    /// <summary>
    /// Provides methods which set up the event sources which are provided by the <see cref="Common"/> library.
    /// </summary>
    public static class CommonEventSources
    {
        /// <summary>
        /// Registers a logging factory with the event sources provided by the <see cref="Common"/> library.
        /// </summary>
        /// <param name="loggerFactory">
        /// A <see cref="ILoggerFactory"/> which is used to log messages. For instance, when the user calls
        /// this method with an instance of the <c>ConsoleLoggerFactory</c>, the event sources will write
        /// messages to the console.
        /// </param>
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
            {
                throw new System.ArgumentNullException(nameof(loggerFactory));
            }

            // Overwrites the logger on both shared singletons. A later call replaces an earlier
            // one. The null check runs first, so bad input leaves both untouched.
            ErrorEventSource.Instance.Logger = loggerFactory.CreateLogger<ErrorEventSource>();
            TracerEventSource.Instance.Logger = loggerFactory.CreateLogger<TracerEventSource>();
        }
    }
}
