/*
 * Hands values from producer threads to a consuming loop: Enqueue and SetException store their
 * input under a lock on the event and then set it, while MoveNext blocks on that event until a
 * value, an exception or disposal arrives, and then dequeues. Disposal ends the loop only after
 * the queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Dalrilor.Common
{
    public class BlockingQueueEnumerator<T> : IEnumerator<T>, IEnumerator, IDisposable
    {
        private readonly Queue<T> queue = new Queue<T>();
        /// <summary>
        /// Also serves as the lock object for every writer; Set wakes a waiting MoveNext, and
        /// MoveNext resets it each time it takes a value.
        /// </summary>
        private readonly ManualResetEvent valueAvailable = new ManualResetEvent(false);
        private T current = default(T);
        private Exception exception = null;
        private bool disposed = false;

        public T Current
        {
            get
            {
                return this.current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return this.current;
            }
        }

        public void Dispose()
        {
            lock (this.valueAvailable)
            {
                this.disposed = true;
                this.valueAvailable.Set();
            }
        }

        public void Enqueue(T value)
        {
            lock (this.valueAvailable)
            {
                this.queue.Enqueue(value);
                this.valueAvailable.Set();
            }
        }

        public void SetException(Exception ex)
        {
            lock (this.valueAvailable)
            {
                this.exception = ex;
                this.valueAvailable.Set();
            }
        }

        public bool MoveNext()
        {
            if (this.queue.Count == 0 && this.exception == null)
            {
                if (!this.disposed)
                {
                    this.valueAvailable.WaitOne();
                }

                // Disposal with nothing queued ends enumeration and leaves Current at the default
                // value.
                if (this.disposed && this.queue.Count == 0 && this.exception == null)
                {
                    this.current = default(T);
                    return false;
                }
            }

            // The exception is never cleared, so it takes precedence over queued values and every
            // later call rethrows it.
            if (this.exception != null)
            {
                throw this.exception;
            }

            lock (this.valueAvailable)
            {
                this.valueAvailable.Reset();
                this.current = this.queue.Dequeue();
            }

            return true;
        }

        public void Reset()
        {
        }
    }
}
