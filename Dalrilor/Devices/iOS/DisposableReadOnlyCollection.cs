using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// A read-only disposable list of disposable objects.
    /// </summary>
    public class DisposableReadOnlyCollection<T> : ReadOnlyCollection<T>, IDisposable
        where T : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DisposableReadOnlyCollection{T}"/> class
        /// that is a wrapper around the specified list.
        /// </summary>
        public DisposableReadOnlyCollection(IList<T> list)
            : base(list)
        {
        }

        /// <summary>
        /// Disposes all elements in the list.
        /// </summary>
        public void Dispose()
        {
            // Disposes the items but not the wrapped list; items disposed elsewhere are disposed
            // again.
            foreach (T item in this)
            {
                item.Dispose();
            }
        }
    }
}
