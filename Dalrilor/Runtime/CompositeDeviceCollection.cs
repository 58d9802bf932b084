using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dalrilor.Primitives;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides an <see cref="ObservableCollection{IDevice}"/> implementation
    /// that is managed by multiple <see cref="IDeviceProvider"/> instances
    /// (<see cref="IDeviceProvider.Devices"/> collections).
    /// The <see cref="CompositeDeviceCollection"/> groups the device objects
    /// exposed by these device providers into a single collection.
    /// </summary>
    public class CompositeDeviceCollection : ObservableCollection<IDevice>
    {
        private Collection<ObservableCollection<IDevice>> sources;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeDeviceCollection"/> class.
        /// </summary>
        public CompositeDeviceCollection()
        {
            sources = new Collection<ObservableCollection<IDevice>>();
        }

        /// <summary>
        /// Gets or sets the <see cref="IDispatcher"/> used to ensure the <see cref="CompositeDeviceCollection"/>
        /// is updated on the main UI thread.
        /// </summary>
        public IDispatcher Dispatcher { get; set; }

        /// <summary>
        /// Adds a new <see cref="ObservableCollection{IDevice}"/> to monitor and keeps
        /// the <see cref="CompositeDeviceCollection"/> in sync with it.
        /// </summary>
        /// <param name="source">
        /// The source to add to the list of sources.
        /// </param>
        public void AddSource(ObservableCollection<IDevice> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Adding the same source twice is ignored, so the handler is never attached more than
            // once.
            if (sources.Contains(source))
            {
                return;
            }

            foreach (IDevice device in source)
            {
                // A device exposed by several sources appears only once. Contains depends on how
                // IDevice defines equality.
                if (!Contains(device))
                {
                    AddWithDispatcher(device);
                }
            }

            // The handler is attached after the initial copy. Changes raised during the copy are
            // therefore missed.
            source.CollectionChanged += SourceCollectionChanged;

            sources.Add(source);
        }

        /// <summary>
        /// Removes a source from the list of sources and stops monitoring it.
        /// </summary>
        /// <param name="source">
        /// The <see cref="ObservableCollection{T}"/> to remove.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="source"/> parameter is <c>null</c>.
        /// </exception>
        /// <remarks>
        /// All devices in the source are removed from the list.
        /// </remarks>
        public void RemoveSource(ObservableCollection<IDevice> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (!sources.Contains(source))
            {
                return;
            }

            // This removes every device in the source, even one that another source still holds.
            // That device will be missing until the other source raises it again.
            foreach (IDevice device in source)
            {
                if (Contains(device))
                {
                    RemoveWithDispatcher(device);
                }
            }

            source.CollectionChanged -= SourceCollectionChanged;
            sources.Remove(source);
        }

        /// <summary>
        /// Adds a device to a <see cref="CompositeDeviceCollection"/> from its corresponding <see cref="IDeviceProvider"/>.
        /// </summary>
        /// <param name="device">
        /// Device that should be added.
        /// </param>
        /// <remarks>
        /// If the method has been invoked from a different thread,
        /// it dispatches the event on the UI thread of the application.
        /// </remarks>
        protected void AddWithDispatcher(IDevice device)
        {
            Invoke(() =>
            {
                Add(device);
            });
        }

        /// <summary>
        /// Removes a device from a <see cref="CompositeDeviceCollection"/> from its corresponding <see cref="IDeviceProvider"/>.
        /// </summary>
        /// <param name="device">
        /// Device that should be removed.
        /// </param>
        /// <remarks>
        /// If the method has been invoked from a different thread,
        /// it dispatches the event on the UI thread of the application.
        /// </remarks>
        protected void RemoveWithDispatcher(IDevice device)
        {
            Invoke(() =>
            {
                Remove(device);
            });
        }

        /// <summary>
        /// Invokes a specific method on the UI thread of the application;
        /// or, if no Dispatcher has been set, runs the method on the
        /// current thread.
        /// </summary>
        /// <param name="action">
        /// A method which can be run on a different thread.
        /// </param>
        protected void Invoke(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The work is marshalled only when a dispatcher exists and this thread lacks access.
            // Otherwise it runs synchronously on the calling thread.
            if ((Dispatcher != null) && (!Dispatcher.CheckAccess()))
            {
                Dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Reset events carry neither NewItems nor OldItems, so on a reset every device that no
        /// source still holds is removed from this collection.
        /// </summary>
        private void SourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                foreach (IDevice device in new List<IDevice>(this))
                {
                    if (!sources.Any(source => source.Contains(device)))
                    {
                        RemoveWithDispatcher(device);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (IDevice device in e.NewItems)
                {
                    if (!Contains(device))
                    {
                        AddWithDispatcher(device);
                    }
                }
            }

            if (e.OldItems != null)
            {
                // Removal is not tracked per source, so a device removed from one source
                // disappears here even if another source still contains it.
                foreach (IDevice device in e.OldItems)
                {
                    if (Contains(device))
                    {
                        RemoveWithDispatcher(device);
                    }
                }
            }
        }
    }
}
