using Microsoft.Extensions.Logging;
using Dalrilor.WebDriver.Interpreters.Interpreters;
using System;

namespace Dalrilor.WebDriver.Interpreters
{
    /// <summary>
    /// Initializes logging for <see cref="IInterpreterEventSource"/> classes.
    /// </summary>
    public static class InterpreterEventSources
    {
        /// <summary>
        /// Initializes logging for WebDriver interpreters.
        /// </summary>
        /// <param name="loggerFactory">The logger factory.</param>
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            // Must run before interpreters log, since the shared event source gets its logger only
            // here.
            SeleniumInterpreterEventSource.Instance.Logger = loggerFactory.CreateLogger<SeleniumInterpreterEventSource>();
        }
    }
}
