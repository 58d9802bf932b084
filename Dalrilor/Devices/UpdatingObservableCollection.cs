using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dalrilor.Devices
{
    /// <summary>
    /// Implements an <see cref="ObservableCollection{T}"/> that can be updated to a new
    /// version of the data source. Any changes in the data source since the previous
    /// version will be correctly applied to the collection.
    /// </summary>
    /// <typeparam name="T">
    /// The data type of the items in the collection.
    /// </typeparam>
    internal class UpdatingObservableCollection<T> : ObservableCollection<T>
    {
        // The method which provides the latest version of the data source.
        private System.Func<IEnumerable<T>> dataSource;

        /// <summary>
        /// Used to check whether an item in the source appears in the collection, and vice-versa.
        /// </summary>
        private EqualityComparer<T> comparer;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatingObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="dataSource">
        /// The data source which provides the latest version of the data.
        /// </param>
        /// <param name="comparer">
        /// An equality comparer which identifies whether two
        /// items are the same.
        /// </param>
        public UpdatingObservableCollection(Func<IEnumerable<T>> dataSource, EqualityComparer<T> comparer)
        {
            // Refresh runs here, so the collection is populated before the constructor returns.
            // dataSource must not be null.
            this.dataSource = dataSource;
            this.comparer = comparer;
            this.Refresh();
        }

        /// <summary>
        /// Updates the items in the <see cref="UpdatingObservableCollection{T}"/> collection
        /// to the latest version of the data from the data source.
        /// </summary>
        public void Refresh()
        {
            // updatedData is enumerated again for every item checked against it. A lazy query from
            // dataSource is therefore re-evaluated each time.
            IEnumerable<T> updatedData = dataSource();

            // Find those items in the data source which are not yet in the collection.
            T[] removedItems = updatedData
                .Where(item => !this.Contains(item, this.comparer))
                .ToArray();

            // Items in the collection that the source no longer contains. Both arrays are
            // materialised before any change, so the adds below do not affect this set.
            T[] existingItems = this
                .Where(item => !updatedData.Contains(item, this.comparer))
                .ToArray();

            // removedItems holds the items new in the source. They are appended at the end, so the
            // collection does not follow source order. Duplicates in the source that are missing
            // here are all added.
            foreach (T item in removedItems)
            {
                this.Add(item);
            }

            // Removals come after additions; each change raises its own CollectionChanged event.
            foreach (T item in existingItems)
            {
                this.Remove(item);
            }
        }
    }
}
