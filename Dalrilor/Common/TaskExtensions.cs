using System.Threading.Tasks;

namespace Dalrilor.Common
{
    /// <summary>
    /// Extension methods on <see cref="Task"/>.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Re-throws the exception of a faulted task, unwrapped from its <see cref="System.AggregateException"/>
        /// and with its original stack trace. A task that is <see langword="null"/>, still running,
        /// completed or cancelled is left alone.
        /// </summary>
        /// <param name="task">The task to check.</param>
        public static void ThrowIfFaulted(this Task task)
        {
            if (task != null && task.IsFaulted)
            {
                task.GetAwaiter().GetResult();
            }
        }
    }
}
