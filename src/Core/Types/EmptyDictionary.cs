/*
 * A read-only dictionary that never holds an entry. Lookups report absence through false, default
 * values or empty collections. Writes through the indexer or Add throw NotSupportedException.
 * Clear, Remove and CopyTo do nothing and never throw, since there is nothing to clear, remove or
 * copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Core.Types
{
	/// <summary>
	/// A dictionary that is always empty and cannot be changed: a shared "nothing" result.
	/// </summary>
	public sealed class EmptyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		/// <summary>
		/// Static fields are shared by every instance with the same TKey and TValue. Arrays are
		/// fixed-size, so callers cannot add to Keys or Values.
		/// </summary>
		private static readonly TKey[] noKeys = new TKey[0];
		private static readonly TValue[] noValues = new TValue[0];

		public TValue this[TKey key]
		{
			// This is the same exception Dictionary throws for a missing key.
			get { throw new KeyNotFoundException("An EmptyDictionary has no keys."); }
			set { throw ReadOnly(); }
		}

		public ICollection<TKey> Keys
		{
			get { return noKeys; }
		}

		public ICollection<TValue> Values
		{
			get { return noValues; }
		}

		public int Count
		{
			get { return 0; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public void Add(TKey key, TValue value)
		{
			throw ReadOnly();
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			throw ReadOnly();
		}

		public void Clear()
		{
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return false;
		}

		public bool ContainsKey(TKey key)
		{
			return false;
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
		}

		public bool Remove(TKey key)
		{
			return false;
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			return false;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			value = default(TValue);
			return false;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			// The iterator yields nothing, so a foreach loop ends at once.
			yield break;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// It returns the exception rather than throwing it, so callers write "throw ReadOnly()"
		/// and the compiler sees each path end in a throw.
		/// </summary>
		private static NotSupportedException ReadOnly()
		{
			return new NotSupportedException("An EmptyDictionary cannot be changed.");
		}
	}
}
