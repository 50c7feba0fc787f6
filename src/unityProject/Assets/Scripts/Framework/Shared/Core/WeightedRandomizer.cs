using System;
using System.Collections.Generic;

using UnityEngine;

namespace Core
{
    /// <summary>
    /// Weighted randomizer helper class to get a consistent
    /// random treasure from a set of weighted entries.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class WeightedRandomizer<T>
    {
        /// <summary>
        /// Holds an entry and its associated weight
        /// </summary>
        public struct WeightedEntry
        {
            /// <summary>
            /// Underlying entry value
            /// </summary>
            public T Value;

            ///<summary>
            /// Underlying entry weight
            /// </summary>
            /// All weights don't have to add up to 100. Think of it more as a ratio,
            /// or distribution of weights. Larger weights are proportionally more likely
            /// to be chosen.
            public float Weight;

            /// <summary>
            /// Ctor with default values
            /// </summary>
            /// <param name="value"></param>
            /// <param name="weight"></param>
            public WeightedEntry(T value, float weight)
            {
                // Weights are not validated, so zero or negative values are stored as given.
                Value = value;
                Weight = weight;
            }
        }

        // incremented as items are added to the list
        private float totalWeight;

        // pick our items from this
        private List<WeightedEntry> weightedEntries = new List<WeightedEntry>();

        /// <summary>
        /// Blank ctor
        /// </summary>
        public WeightedRandomizer()
        {
        }

        /// <summary>
        /// Ctor of an array of entries
        /// </summary>
        public WeightedRandomizer(IEnumerable<KeyValuePair<T,float>> entries)
        {
            // A null sequence gives an empty randomizer.
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    AddEntry(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// Adds a single entry and its associated weight to the randomizer
        /// </summary>
        public void AddEntry(T value, float weight)
        {
            // add to underlying list
            weightedEntries.Add(new WeightedEntry(value, weight));

            // increment weight count for total number
            totalWeight += weight;
        }

        /// <summary>
        /// Clears all entries from the randomizer
        /// </summary>
        public void ClearEntries()
        {
            // The total must be reset along with the list, or later picks would range past the
            // real weights.
            weightedEntries.Clear();
            totalWeight = 0;
        }

        /// <summary>
        /// Pick a random entry based on our weights
        /// </summary>
        public T GetRandomEntry()
        {
            // pick a random number from 0 to the total number of weights
            float r = UnityEngine.Random.Range(0.0f, totalWeight);

            // increment this puppy the same way we did when setting our options
            float search = 0;

            // now pick from them
            for (int i = 0; i < weightedEntries.Count; i++)
            {
                // continue to increment our search all the way up to r
                search += weightedEntries[i].Weight;

                // if we've reached or exceeded r, we found our match (should always happen)
                if (search >= r)
                {
                    // r is drawn inclusive in [0, totalWeight] and matched against running sums.
                    // With weights 1 and 3, r of 0.7 gives the first entry and r of 2.5 the
                    // second. With no entries, default(T) is returned.
                    return weightedEntries[i].Value;
                }
            }

            //this should NEVER happen
            return default(T);
        }

        /// <summary>
        /// Returns the number of entries in this weighted randomizer
        /// </summary>
        public int Count
        {
            get { return weightedEntries.Count; }
        }
    }
}
