using System;
using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// Helpers for sequences: a single item as a sequence, and random order.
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
