using System;
using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// Helpers for sequences: a single item as a sequence, random order, a weighted random draw.
	/// </summary>
	public static class IEnumerableUtils
	{
		private static readonly Random sharedRng = new Random();

		/// <summary>
		/// A sequence holding only the given item.
		/// </summary>
		public static IEnumerable<T> ToEnumerable<T>(T item)
		{
			yield return item;
		}

		/// <summary>
		/// The items in a random order (a shuffled copy, taken when enumeration starts).
		/// </summary>
		public static IEnumerable<T> Randomize<T>(this IEnumerable<T> source, Random rng = null)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			return RandomizeIterator(source, rng);
		}

		/// <summary>
		/// Shuffles the list in place.
		/// </summary>
		public static void Randomize<T>(this IList<T> list, Random rng = null)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}
			Shuffle(list, rng ?? sharedRng);
		}

		/// <summary>
		/// An item drawn at random, each with a chance in proportion to its weight (items of weight 0 or less are never
		/// drawn); the default when no item has a weight above 0.
		/// </summary>
		public static T WeightedRandom<T>(this IEnumerable<T> source, Func<T, double> weight, Random rng = null)
		{
			List<T> items = new List<T>(source);
			double total = 0;
			foreach (T item in items)
			{
				total += Math.Max(0, weight(item));
			}
			double roll = (rng ?? sharedRng).NextDouble() * total;
			foreach (T item in items)
			{
				double w = Math.Max(0, weight(item));
				if (w > 0 && roll < w)
				{
					return item;
				}
				roll -= w;
			}
			return default(T);
		}

		/// <summary>Whether the collection is there and holds at least one item.</summary>
		public static bool IsNotEmpty<T>(this ICollection<T> collection)
		{
			return collection != null && collection.Count > 0;
		}

		/// <summary>ForEach over a dictionary's values, as List&lt;T&gt; has it.</summary>
		public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue>.ValueCollection values, Action<TValue> action)
		{
			foreach (TValue value in values)
			{
				action(value);
			}
		}

		private static IEnumerable<T> RandomizeIterator<T>(IEnumerable<T> source, Random rng)
		{
			List<T> items = new List<T>(source);
			Shuffle(items, rng ?? sharedRng);
			foreach (T item in items)
			{
				yield return item;
			}
		}

		// Fisher-Yates.
		private static void Shuffle<T>(IList<T> list, Random rng)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = rng.Next(i + 1);
				T swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}
	}
}
