/*
 * Manual-reset event that tasks can await, built on a TaskCompletionSource whose completion means
 * the event is set. Set completes the current task and releases all waiters. Reset swaps in a
 * fresh task only when the current one is complete, so waiters holding an uncompleted task keep
 * waiting for the next Set.
 */
namespace Dalrilor.Common.IO
{
    using System.Threading;
    using System.Threading.Tasks;

    public class AsyncManualResetEvent
    {
        private readonly object mutex = new object();

        private TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

        public AsyncManualResetEvent(bool set)
        {
            // On a new instance the task is not yet complete, so Reset does nothing here.
            this.Reset();
            if (set)
            {
                this.Set();
            }
        }

        public AsyncManualResetEvent() : this(false)
        {
        }

        public bool IsSet
        {
            get
            {
                lock (this.mutex)
                {
                    return this.tcs.Task.IsCompleted;
                }
            }
        }

        public void Set()
        {
            lock (this.mutex)
            {
                // TrySetResult makes repeated Set calls harmless.
                this.tcs.TrySetResult(true);
            }
        }

        public void Reset()
        {
            lock (this.mutex)
            {
                if (this.tcs.Task.IsCompleted)
                {
                    this.tcs = new TaskCompletionSource<bool>();
                }
            }
        }

        public Task WaitAsync()
        {
            // Each waiter gets the task current at call time; a later Reset does not change a task
            // already returned as complete.
            return this.tcs.Task;
        }

        public Task WaitAsync(CancellationToken cancellationToken)
        {
            // Cancellation ends only this wait, with a cancelled task; the event itself is
            // unchanged.
            return this.tcs.Task.WaitAsync(cancellationToken);
        }

        public void Wait()
        {
            // Blocks the calling thread until Set is called.
            this.tcs.Task.GetAwaiter().GetResult();
        }
    }
}
