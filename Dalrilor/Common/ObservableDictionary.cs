/*
 * Keeps its entries in a private Dictionary and forwards every read to it. Each change through
 * Add, Remove, Clear or the indexer's setter first updates that dictionary, then goes through
 * OnCollectionChanged, which raises CollectionChanged and then a property change for Count. Event
 * items are KeyValuePair entries, so handlers get key and value together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Dalrilor.Common
{
    /// <summary>
    /// A dictionary which tells of its changes: entries added, replaced or removed raise
    /// <see cref="CollectionChanged"/> with the <see cref="KeyValuePair{TKey, TValue}"/> entries
    /// concerned, and mark the dictionary dirty.
    /// </summary>
    /// <typeparam name="TKey">
    /// The type of the keys.
    /// </typeparam>
    /// <typeparam name="TValue">
    /// The type of the values.
    /// </typeparam>
    public class ObservableDictionary<TKey, TValue> : ActiveDataObject, IDictionary<TKey, TValue>, INotifyCollectionChanged
    {
        /// <summary>
        /// Holds every entry; only this class's methods reach it, so each change passes through
        /// OnCollectionChanged.
        /// </summary>
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        /// <inheritdoc/>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <inheritdoc/>
        public ICollection<TKey> Keys => this.items.Keys;

        /// <inheritdoc/>
        public ICollection<TValue> Values => this.items.Values;

        /// <inheritdoc/>
        public int Count => this.items.Count;

        /// <inheritdoc/>
        public bool IsReadOnly => false;

        /// <inheritdoc/>
        public new TValue this[TKey key]
        {
            get
            {
                return this.items[key];
            }

            set
            {
                // An existing key gives a Replace event; a missing key goes through Add, so it
                // raises Add instead.
                if (this.items.TryGetValue(key, out TValue old))
                {
                    this.items[key] = value;
                    // Raised after the store, with the new pair first and the old pair second:
                    // setting key "a" from 1 to 2 reports new ("a", 2) and old ("a", 1). It is
                    // raised even when the new value equals the old one.
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old)));
                }
                else
                {
                    this.Add(key, value);
                }
            }
        }

        /// <inheritdoc/>
        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate key before the next line runs, so a failed add
            // raises no event.
            this.items.Add(key, value);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        /// <inheritdoc/>
        public void Add(KeyValuePair<TKey, TValue> item) => this.Add(item.Key, item.Value);

        /// <inheritdoc/>
        public bool Remove(TKey key)
        {
            // The old value is read first because the Remove event must carry it; a missing key
            // returns false without any event.
            if (!this.items.TryGetValue(key, out TValue old))
            {
                return false;
            }

            this.items.Remove(key);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, old)));
            return true;
        }

        /// <inheritdoc/>
        public bool Remove(KeyValuePair<TKey, TValue> item) => this.Contains(item) && this.Remove(item.Key);

        /// <inheritdoc/>
        public void Clear()
        {
            this.items.Clear();
            // Reset carries no items, so handlers must read the whole dictionary again; it is
            // raised even if the dictionary was already empty.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <inheritdoc/>
        public bool ContainsKey(TKey key) => this.items.ContainsKey(key);

        /// <inheritdoc/>
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)this.items).Contains(item);

        /// <inheritdoc/>
        public bool TryGetValue(TKey key, out TValue value) => this.items.TryGetValue(key, out value);

        /// <inheritdoc/>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)this.items).CopyTo(array, arrayIndex);

        /// <inheritdoc/>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this.items.GetEnumerator();

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator() => this.items.GetEnumerator();

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // CollectionChanged comes before the Count notification, and Count is notified even
            // for a Replace, which leaves it unchanged.
            this.CollectionChanged?.Invoke(this, e);
            this.OnPropertyChanged(nameof(this.Count));
        }
    }
}
