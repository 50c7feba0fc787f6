/*
 * Keeps an order's rewards as an item-to-amount map plus a claimed flag, inside a state map it
 * shares with its owner. RewardMap is the typed view callers use; it reads and writes the untyped
 * "i" map found through Items, and each change goes through Changed, which drops an emptied "i"
 * map and raises ModelChanged. Order listens to that event and copies this state into its own "r"
 * key. Because Order passes its existing "r" map in as data, a rebuilt order's rewards edit that
 * same map in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using gs.data;
using Kitty.DataModel;

namespace Kitty.Orders.Types
{
    /// <summary>
    /// What filling an order (or one of its buckets) grants: item id → amount in "i", and "c" once claimed.
    /// Rewards writes through to the state; every change raises ModelChanged.
    /// </summary>
    public class OrderRewards : BaseModel
    {
        public const string ITEMS_PATH = "i";
        public const string CLAIMED_PATH = "c";

        /// <summary>
        /// The view returned by Rewards; it keeps no values of its own and reads the state each
        /// time.
        /// </summary>
        private readonly RewardMap rewards;

        public OrderRewards() : this(null)
        {
        }

        public OrderRewards(IDictionary<string, object> data)
        {
            // Data passed in is used as is rather than copied, so edits here reach whoever holds
            // that map.
            stateData = data ?? Data.Obj();
            rewards = new RewardMap(this);
        }

        /// <summary>Item id → amount.</summary>
        public IDictionary<string, long> Rewards
        {
            get { return rewards; }
        }

        public bool Claimed
        {
            // An absent "c" reads as not claimed.
            get { return Data.Opt<bool>(stateData, CLAIMED_PATH, false); }
            set { SetStateProperty(CLAIMED_PATH, value, x => !x); }
        }

        /// <summary>
        /// Only writers pass create = true, so reading never adds an empty "i" map to the state.
        /// </summary>
        private IDictionary<string, object> Items(bool create)
        {
            IDictionary<string, object> items = Data.Opt<IDictionary<string, object>>(stateData, ITEMS_PATH, null);
            if (items == null && create)
            {
                items = new Dictionary<string, object>();
                Data.Set(stateData, ITEMS_PATH, items);
            }
            return items;
        }

        /// <summary>
        /// Removing an empty map keeps the state free of "i": {} once the last reward goes. For
        /// example, Add("coins", 50) creates "i" with one entry, and a later Remove("coins")
        /// deletes "i" again.
        /// </summary>
        private void Changed()
        {
            IDictionary<string, object> items = Items(false);
            if (items != null && items.Count == 0)
            {
                Data.Del(stateData, ITEMS_PATH);
            }
            DispatchModelChanged();
        }

        /// <summary>The items map of the state seen as item id → amount.</summary>
        private class RewardMap : IDictionary<string, long>
        {
            private readonly OrderRewards owner;

            public RewardMap(OrderRewards owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// With no "i" map this is a new empty dictionary, so reads find nothing and removals
            /// find nothing to remove.
            /// </summary>
            private IDictionary<string, object> Items
            {
                get { return owner.Items(false) ?? new Dictionary<string, object>(); }
            }

            public long this[string key]
            {
                get
                {
                    long value;
                    if (!TryGetValue(key, out value))
                    {
                        throw new KeyNotFoundException(key);
                    }
                    return value;
                }
                set
                {
                    // Creates "i" on first write and overwrites any existing amount for the key.
                    owner.Items(true)[key] = value;
                    owner.Changed();
                }
            }

            public ICollection<string> Keys
            {
                // Keys and Values are copies, so changing them does not touch the rewards.
                get { return new List<string>(Items.Keys); }
            }

            public ICollection<long> Values
            {
                get
                {
                    List<long> values = new List<long>();
                    foreach (KeyValuePair<string, long> kvp in this)
                    {
                        values.Add(kvp.Value);
                    }
                    return values;
                }
            }

            public int Count
            {
                get { return Items.Count; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            public void Add(string key, long value)
            {
                IDictionary<string, object> items = owner.Items(true);
                // A key that is already present makes Add throw before Changed runs, so no event
                // is raised.
                items.Add(key, value);
                owner.Changed();
            }

            public void Add(KeyValuePair<string, long> item)
            {
                Add(item.Key, item.Value);
            }

            public void Clear()
            {
                // When there is no "i" map, this clears a throwaway dictionary but still raises
                // ModelChanged.
                Items.Clear();
                owner.Changed();
            }

            public bool Contains(KeyValuePair<string, long> item)
            {
                long value;
                return TryGetValue(item.Key, out value) && value == item.Value;
            }

            public bool ContainsKey(string key)
            {
                return Items.ContainsKey(key);
            }

            public void CopyTo(KeyValuePair<string, long>[] array, int arrayIndex)
            {
                foreach (KeyValuePair<string, long> kvp in this)
                {
                    array[arrayIndex++] = kvp;
                }
            }

            public IEnumerator<KeyValuePair<string, long>> GetEnumerator()
            {
                // Iterating a snapshot lets callers change the rewards inside a foreach over them.
                foreach (KeyValuePair<string, object> kvp in new List<KeyValuePair<string, object>>(Items))
                {
                    yield return new KeyValuePair<string, long>(kvp.Key, Convert.ToInt64(kvp.Value));
                }
            }

            public bool Remove(string key)
            {
                if (!Items.Remove(key))
                {
                    return false;
                }
                owner.Changed();
                return true;
            }

            public bool Remove(KeyValuePair<string, long> item)
            {
                // The pair is removed only when the stored amount, after conversion, equals the
                // given one.
                return Contains(item) && Remove(item.Key);
            }

            public bool TryGetValue(string key, out long value)
            {
                object raw;
                // A null value counts as missing; any other stored number is converted with
                // Convert.ToInt64, whatever numeric type the state holds.
                if (Items.TryGetValue(key, out raw) && raw != null)
                {
                    value = Convert.ToInt64(raw);
                    return true;
                }
                value = 0L;
                return false;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
