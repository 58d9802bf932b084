using Dalrilor.Primitives;
using System;
using System.Collections.ObjectModel;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// The devices which one <see cref="IDeviceProvider"/> knows of. Derived classes fill the
    /// collection and keep it up to date.
    /// </summary>
    public abstract class ObservableDeviceCollection : ObservableCollection<IDevice>, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableDeviceCollection"/> class.
        /// </summary>
        /// <param name="provider">
        /// The device provider which owns this collection.
        /// </param>
        protected ObservableDeviceCollection(IDeviceProvider provider)
        {
            this.Provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// Gets the device provider which owns this collection.
        /// </summary>
        public IDeviceProvider Provider { get; }

        /// <summary>
        /// Gets a value indicating whether this collection has been disposed.
        /// </summary>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Fills the collection for the first time. The provider calls this once, after creating
        /// the collection.
        /// </summary>
        public virtual void Initialize()
        {
            this.EnsureNotDisposed();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources of this collection.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> when called from <see cref="Dispose()"/>.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            this.IsDisposed = true;
        }

        /// <summary>
        /// Throws an <see cref="ObjectDisposedException"/> once this collection has been disposed.
        /// </summary>
        protected void EnsureNotDisposed()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }
    }
}
