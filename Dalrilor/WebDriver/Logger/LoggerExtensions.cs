using System;
using System.Threading.Tasks;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System.Diagnostics;

namespace Dalrilor.WebDriver.Logger
{
    /// <summary>
    /// Extensions for logging to e.g. the console and file system.
    /// </summary>
    public static class LoggerExtensions
    {
        /// <summary>
        /// Logs an action, i.e. captures the message, duration, script,
        /// screenshots, ...
        /// </summary>
        /// <param name="logger">
        /// The logger capturing the logs.
        /// </param>
        /// <param name="action">
        /// The code to run.
        /// </param>
        /// <param name="sessionId">
        /// The session ID of the test we're running.
        /// </param>
        /// <param name="message">
        /// The log message to add.
        /// </param>
        /// <param name="screenshot">
        /// A Task that, when awaited, takes a screenshot. The screenshot is only taken
        /// when the logger logs results.
        /// </param>
        /// <returns>
        /// The task in which the action is performed.
        /// </returns>
        public static async Task LogAction(this ITestLogger logger, Func<Task> action, Guid sessionId, string message, Func<Task<byte[]>> screenshot)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // Stays null when the logger has no screenshot support or no screenshot delegate was
            // given; LogMessage then stores no screenshot.
            Task<byte[]> screenshotTask = null;
            if (logger.SupportsScreenshots && screenshot != null)
            {
                try
                {
                    // The screenshot is taken and awaited before the action runs, so it shows the
                    // screen as it was before the step.
                    screenshotTask = screenshot.Invoke();
                    // A failed screenshot is swallowed so it never stops the action; the faulted
                    // task is still passed on and LogMessage ignores its exception.
                    await screenshotTask.ConfigureAwait(false);
                }
                catch
                {
                    // By design
                }
            }

            // action.Invoke() starts the action here, after the screenshot; wrapping it as
            // Task<bool> lets the non-generic overload reuse LogFunction.
            await logger.LogFunction(ActionToFunction(action.Invoke()), sessionId, message, screenshotTask).ConfigureAwait(false);
        }

        /// <summary>
        /// Logs an action, i.e. captures the message, duration, script,
        /// screenshots, ...
        /// </summary>
        /// <typeparam name="T">
        /// The type returned by the function.
        /// </typeparam>
        /// <param name="logger">
        /// The logger capturing the logs.
        /// </param>
        /// <param name="action">
        /// The code to run.
        /// </param>
        /// <param name="sessionId">
        /// The session ID of the test we're running.
        /// </param>
        /// <param name="message">
        /// The log message to add.
        /// </param>
        /// <param name="screenshot">
        /// A Task that, when awaited, takes a screenshot. The screenshot is only taken
        /// when the logger logs results.
        /// </param>
        /// <returns>
        /// A <see cref="Task{T}"/> representing the asynchronous function. The value
        /// of <see cref="Task{T}.Result"/> contains the result of the computation.
        /// </returns>
        public static async Task<T> LogFunction<T>(this ITestLogger logger, Task<T> action, Guid sessionId, string message, Task<byte[]> screenshot)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The time stamp is taken in UTC when logging starts, but the task passed in may
            // already be running, so Elapsed may miss time spent before this point.
            var timeStamp = DateTime.UtcNow;
            var stopWatch = new Stopwatch();

            stopWatch.Start();

            try
            {
                // Awaiting the caller's task measures its run time; a fault or cancellation lands
                // in the catch below.
                var result = await action.ConfigureAwait(false);
                stopWatch.Stop();

                if (logger != null)
                {
                    // The widget is always null here, because this overload has no widget
                    // parameter.
                    await logger.LogMessage(sessionId, message, null, true, timeStamp, stopWatch.Elapsed,
                        screenshot).ConfigureAwait(false);
                }

                return result;
            }
            catch (Exception ex)
            {
                stopWatch.Stop();

                if (logger != null)
                {
                    // The failed entry is written before the session is marked as errored; both
                    // happen before the original exception is rethrown.
                    await logger.LogMessage(sessionId, message, null, false, timeStamp, stopWatch.Elapsed,
                        screenshot).ConfigureAwait(false);

                    logger.SessionRuntimeException(sessionId, ex);
                }

                // Rethrows with the original stack trace, so logging never hides the test failure
                // from the caller.
                throw;
            }
        }

        /// <summary>
        /// Logs an action, i.e. captures the message, duration, script,
        /// screenshots, ...
        /// </summary>
        /// <param name="logger">
        /// The logger capturing the logs.
        /// </param>
        /// <param name="sessionGuid">
        /// The session ID.
        /// </param>
        /// <param name="message">
        /// The log message to add.
        /// </param>
        /// <param name="screenshot">
        /// A Task that, when awaited, takes a screenshot. The screenshot is only taken
        /// when the logger logs results.
        /// </param>
        public static async Task LogMessage(this ITestLogger logger, Guid sessionGuid, string message, Task<byte[]> screenshot)
        {
            if (logger != null)
            {
                // Records a plain message entry: it always counts as a success and has zero
                // duration.
                await logger.LogMessage(sessionGuid, message, null, true, DateTime.UtcNow, TimeSpan.Zero, screenshot).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Wraps a <see cref="Task"/> in a <see cref="Task{T}"/> which returns
        /// <see langword="true"/> once the task has completed.
        /// </summary>
        /// <param name="action">
        /// The task to wrap.
        /// </param>
        /// <returns>
        /// A task which completes with <see langword="true"/> when <paramref name="action"/> completes.
        /// </returns>
        private static async Task<bool> ActionToFunction(Task action)
        {
            // Exceptions from the wrapped task pass through unchanged.
            await action.ConfigureAwait(false);
            return true;
        }
    }
}
