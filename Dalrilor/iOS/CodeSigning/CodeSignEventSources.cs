using Microsoft.Extensions.Logging;

namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// Provides methods which set up the event sources of the code signing library.
    /// </summary>
    public static class CodeSignEventSources
    {
        /// <summary>
        /// Registers a logging factory with the event sources of the code signing library.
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

            IpaSignerEventSource.Instance.Logger = loggerFactory.CreateLogger<IpaSignerEventSource>();
            CodeSignEventSource.Instance.Logger = loggerFactory.CreateLogger<CodeSignEventSource>();
            HashEqualityComparerEventSource.Instance.Logger = loggerFactory.CreateLogger<HashEqualityComparerEventSource>();
        }
    }
}
