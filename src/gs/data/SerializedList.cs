using System;
using System.Collections;
using System.Collections.Generic;

namespace gs.data
{
    /// <summary>
    /// A list of models that knows its serialized form: State is the list of each item's state, ready to be set
    /// in a data tree. Adding, removing or replacing items raises ModelChanged so that the owner can store the
    /// new State.
    /// </summary>
    public class SerializedList<T> : IList<T>
    {
        private readonly List<T> items;
        private readonly Func<T, object> serialize;

        public event EventHandler ModelChanged;

        /// <summary>Builds the models from their states (data may be null: an empty list).</summary>
        public SerializedList(IList<object> data, Func<object, T> deserialize, Func<T, object> serialize)
            : this(new List<T>(), serialize)
        {
            if (deserialize == null)
            {
                throw new ArgumentNullException("deserialize");
            }
            if (data != null)
            {
                foreach (object itemData in data)
                {
                    items.Add(deserialize(itemData));
                }
            }
        }

        public SerializedList(IList<T> items, Func<T, object> serialize)
        {
            if (serialize == null)
            {
                throw new ArgumentNullException("serialize");
            }
            this.items = items == null ? new List<T>() : new List<T>(items);
            this.serialize = serialize;
        }

        /// <summary>The serialized items, in order (a new list on each call).</summary>
        public List<object> State
        {
            get
            {
                List<object> state = new List<object>(items.Count);
                foreach (T item in items)
                {
                    state.Add(serialize(item));
                }
                return state;
            }
        }

        public T this[int index]
        {
            get { return items[index]; }
            set
            {
                items[index] = value;
                OnModelChanged();
            }
        }

        public int Count { get { return items.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(T item)
        {
            items.Add(item);
            OnModelChanged();
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            OnModelChanged();
        }

        public bool Remove(T item)
        {
            if (!items.Remove(item))
            {
                return false;
            }
            OnModelChanged();
            return true;
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            OnModelChanged();
        }

        public void Clear()
        {
            items.Clear();
            OnModelChanged();
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        private void OnModelChanged()
        {
            EventHandler handler = ModelChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
