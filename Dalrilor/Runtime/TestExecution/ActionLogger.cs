using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.TestExecution
{
    /// <summary>
    /// Logs the execution of actions.
    /// </summary>
    class ActionLogger
    {
        /// <summary>
        /// Accepts an action that would generate a test log; the action is not invoked.
        /// </summary>
        /// <param name="logAction">An <see cref="Action"/> that would write to the test log.</param>
        public static void Log(Action<IMobileTestLogGenerator> logAction)
        {
        }


        /// <summary>
        /// Executes an action that returns a value. The log actions are not invoked.
        /// </summary>
        /// <typeparam name="T">Type that the log success action returns</typeparam>
        /// <param name="action">A <see cref="Func{T, TResult}"/> that does the work.</param>
        /// <param name="successLogAction">A <see cref="Func{IMobileTestLogGenerator, Action{DateTime, TimeSpan}}"/> that logs a successful execution of the action.</param>
        /// <param name="failureLogAction">A <see cref="Func{IMobileTestLogGenerator, Action{DateTime, TimeSpan, Exception}}"/> that logs a failed execution of the action.</param>
        /// <returns>A <see cref="Task{T}"/> representing the asynchronous operation.</returns>
        public static Task<T> Log<T>(
            Func<Task<T>> action,
            Func<IMobileTestLogGenerator, Action<DateTime, TimeSpan>> successLogAction,
            Func<IMobileTestLogGenerator, Action<DateTime, TimeSpan, Exception>> failureLogAction)
        {
            // The casts pick the Action overload; the generator-based log functions are dropped
            // and nothing is logged.
            return Log<T>(action, (Action<DateTime, TimeSpan>)null, (Action<DateTime, TimeSpan, Exception>)null);
        }

        /// <summary>
        /// Executes an action. The log actions are not invoked.
        /// </summary>
        /// <param name="action">A <see cref="Func{Task}"/> that does the work.</param>
        /// <param name="successLogAction">A <see cref="Func{IMobileTestLogGenerator, Action{DateTime, TimeSpan}}"/> that logs a successful execution of the action.</param>
        /// <param name="failureLogAction">A <see cref="Func{IMobileTestLogGenerator, Action{DateTime, TimeSpan, Exception}}"/> that logs a failed execution of the action.</param>
        /// <returns>A <see cref="Task"/> representing the asynchrounous operation.</returns>
        public static Task Log(
            Func<Task> action,
            Func<IMobileTestLogGenerator, Action<DateTime, TimeSpan>> successLogAction,
            Func<IMobileTestLogGenerator, Action<DateTime, TimeSpan, Exception>> failureLogAction)
        {
            // As above, both log functions are replaced with null, so only the action runs.
            return Log(action, (Action<DateTime, TimeSpan>)null, (Action<DateTime, TimeSpan, Exception>)null);
        }

        /// <summary>
        /// Executes an action, and log the execution of the action, along with any errors.
        /// </summary>
        /// <param name="action">A <see cref="Func{Task}"/> that does the work.</param>
        /// <param name="successLogAction">A <see cref="Func{DateTime, TimeSpan}"/> that logs a successful execution of the action.</param>
        /// <param name="failureLogAction">A <see cref="Func{DateTime, TimeSpan, Exception}"/> that logs a failed execution of the action.</param>
        /// <returns>A <see cref="Task"/> representing the asynchrounous operation.</returns>
        public static async Task Log(Func<Task> action, Action<DateTime, TimeSpan> successLogAction, Action<DateTime, TimeSpan, Exception> failureLogAction)
        {
            // The time stamp is wall-clock time at the start, while the duration comes from the
            // stopwatch, so clock changes do not skew it.
            DateTime timeStamp = DateTime.Now;
            Stopwatch stopwatch = new Stopwatch();

            stopwatch.Start();

            try
            {
                await action().ConfigureAwait(false);
                stopwatch.Stop();

                // The success logger runs inside the try; if it throws, the failure logger also
                // runs and that exception is rethrown.
                if (successLogAction != null)
                {
                    successLogAction(timeStamp, stopwatch.Elapsed);
                }
            }
            catch (Exception e)
            {
                stopwatch.Stop();

                if (failureLogAction != null)
                {
                    failureLogAction(timeStamp, stopwatch.Elapsed, e);
                }

                // A bare throw keeps the original stack trace; logging never swallows the failure.
                throw;
            }
        }

        /// <summary>
        /// Executes an action that returns a value, and log the execution of the action, along with any errors.
        /// </summary>
        /// <typeparam name="T">Type that the log success action returns</typeparam>
        /// <param name="action">A <see cref="Func{T, TResult}"/> that does the work.</param>
        /// <param name="successLogAction">A <see cref="Func{DateTime, TimeSpan}"/> that logs a successful execution of the action.</param>
        /// <param name="failureLogAction">A <see cref="Func{DateTime, TimeSpan, Exception}"/> that logs a failed execution of the action.</param>
        /// <returns>A <see cref="Task{T}"/> representing the asynchronous operation.</returns>
        public static async Task<T> Log<T>(
            Func<Task<T>> action,
            Action<DateTime, TimeSpan> successLogAction,
            Action<DateTime, TimeSpan, Exception> failureLogAction)
        {
            DateTime timeStamp = DateTime.Now;
            Stopwatch stopwatch = new Stopwatch();

            stopwatch.Start();

            try
            {
                // The result is returned only after the success logger has run.
                var ret = await action().ConfigureAwait(false);
                stopwatch.Stop();

                if (successLogAction != null)
                {
                    successLogAction(timeStamp, stopwatch.Elapsed);
                }

                return ret;
            }
            catch (Exception e)
            {
                // Stopped before logging so the elapsed time excludes the logger's own work.
                stopwatch.Stop();

                if (failureLogAction != null)
                {
                    failureLogAction(timeStamp, stopwatch.Elapsed, e);
                }

                // Rethrown after logging so the caller still sees the failure.
                throw;
            }
        }
    }
}
