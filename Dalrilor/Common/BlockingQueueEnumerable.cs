/*
 * Exposes a blocking producer-consumer queue as an enumerable: producers call Enqueue or
 * SetException, a foreach blocks until each value arrives, and Dispose lets the loop finish once
 * the queue is drained.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dalrilor.Common
{
    public class BlockingQueueEnumerable<T> : IEnumerable<T>, IEnumerable, IDisposable
    {
        private readonly BlockingQueueEnumerator<T> enumerator;

        public BlockingQueueEnumerable()
        {
            this.enumerator = new BlockingQueueEnumerator<T>();
        }

        public void Dispose()
        {
            this.enumerator.Dispose();
        }

        public void Enqueue(T value)
        {
            this.enumerator.Enqueue(value);
        }

        public void SetException(Exception ex)
        {
            this.enumerator.SetException(ex);
        }

        /// <summary>
        /// Every call returns the same shared enumerator, so concurrent loops split the values
        /// between them rather than each seeing all of them.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return this.enumerator;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.enumerator;
        }
    }
}
