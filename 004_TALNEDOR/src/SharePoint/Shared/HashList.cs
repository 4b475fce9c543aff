/*
 * Keeps identifiable items in a plain list, so order is insertion order and duplicate ids are
 * allowed. The key indexer scans the items with object.Equals on each Id and returns the first
 * match or null; Contains(TKey) gives its answer the same way. Each key lookup therefore costs one
 * pass over the list. The explicit IHashList and IList members expose the same list through the
 * IIdentifiable view and cast items back to T.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TALNEDOR.SharePoint.Shared
{
    /// <summary>
    /// A list of identifiable items in the order they were added that also finds an item by its
    /// identifier; an identifier that is not in the list gives null.
    /// </summary>
    [Serializable]
    public class HashList<TKey, T> : IHashList<TKey> where T : class, IIdentifiable<TKey>
    {
        private readonly List<T> _items = new List<T>();

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        public T this[TKey key]
        {
            // When ids repeat, only the earliest item is found; a null key finds an item whose Id
            // is null.
            get { return _items.Find(i => Equals(i.Id, key)); }
        }

        public bool Contains(TKey key)
        {
            return this[key] != null;
        }

        public void Add(T item)
        {
            _items.Add(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(T item) { return _items.Contains(item); }
        public int IndexOf(T item) { return _items.IndexOf(item); }
        public void Insert(int index, T item) { _items.Insert(index, item); }
        public bool Remove(T item) { return _items.Remove(item); }
        public void RemoveAt(int index) { _items.RemoveAt(index); }
        public void CopyTo(T[] array, int arrayIndex) { _items.CopyTo(array, arrayIndex); }
        public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        IIdentifiable<TKey> IHashList<TKey>.this[TKey key]
        {
            get { return this[key]; }
        }

        IIdentifiable<TKey> IList<IIdentifiable<TKey>>.this[int index]
        {
            get { return _items[index]; }
            // Setting or adding an item that is not a T throws InvalidCastException, while the
            // lookups below use "as", so such an item is searched for as null.
            set { _items[index] = (T)value; }
        }

        int IList<IIdentifiable<TKey>>.IndexOf(IIdentifiable<TKey> item) { return _items.IndexOf(item as T); }
        void IList<IIdentifiable<TKey>>.Insert(int index, IIdentifiable<TKey> item) { _items.Insert(index, (T)item); }
        void ICollection<IIdentifiable<TKey>>.Add(IIdentifiable<TKey> item) { _items.Add((T)item); }
        bool ICollection<IIdentifiable<TKey>>.Contains(IIdentifiable<TKey> item) { return _items.Contains(item as T); }
        /// <summary>
        /// List&lt;T&gt;.CopyTo only takes a T[], so the items go through a T[] and Array.CopyTo
        /// into the wider array.
        /// </summary>
        void ICollection<IIdentifiable<TKey>>.CopyTo(IIdentifiable<TKey>[] array, int arrayIndex) { _items.ToArray().CopyTo(array, arrayIndex); }
        bool ICollection<IIdentifiable<TKey>>.Remove(IIdentifiable<TKey> item) { return _items.Remove(item as T); }
        IEnumerator<IIdentifiable<TKey>> IEnumerable<IIdentifiable<TKey>>.GetEnumerator() { return _items.GetEnumerator(); }
    }
}
