/*
 * Produces combinations of a given size from a collection, drawn in randomized order. It keeps one
 * array per position, taken from source.Randomize(rng), plus an odometer of indexes in which the
 * first position turns fastest. Each step advances the odometer, refreshes the arrays of the
 * positions it touched, and picks one item per position. Unless duplicates are allowed, a
 * combination is yielded only when all its items are distinct under the given comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
	public static class ICollectionUtils
	{
		// some interesting links that might help performance
		// http://codereview.stackexchange.com/questions/4058/random-combinations-code-in-c-sharp-optimization
		// http://stackoverflow.com/questions/10629990/need-to-generate-all-possible-combinations-of-an-array-in-c-sharp
		// http://stackoverflow.com/questions/545703/combination-of-k-sized-subset-from-an-array-of-n-elements
		public static IEnumerable<IEnumerable<T>> RandomizedCombinations<T>(this ICollection<T> source,
				int size,
				bool allowDuplicates = false,
				Random rng = null,
				IEqualityComparer<T> equalityComparer = null)
		{
			// Iteration is deferred: nothing runs, including the Randomize calls, until
			// enumeration starts.
			var randomSources = Enumerable.Range(0, size)
					.Select(s => source.Randomize(rng).ToArray())
					.ToArray();
			var counters = new int[size];
			// A size of zero gives no source arrays and therefore no results.
			if (!randomSources.Any())
				yield break;

			var current = randomSources.Select((rs, i) => !rs.Any() ? default(T) : rs[counters[i]]).ToArray();
			if (allowDuplicates || current.Distinct(equalityComparer).Count() == size) yield return current;

			while (counters.Any(i => i < source.Count()) && randomSources.Any())
			{
				var incrementCount = 0;
				while (incrementCount < counters.Length)
				{
					if (++counters[incrementCount] < source.Count)
					{
						break;
					}
					counters[incrementCount] = 0;
					incrementCount += 1;
				}

				// Every position has rolled over, so the odometer has wrapped and enumeration
				// ends. Example: with 3 items and size 2, the counters visit all 9 index pairs
				// before this happens.
				if (incrementCount == size)
					break;

				for (var i = incrementCount; i >= 0; i--)
				{
					if (allowDuplicates || !counters.Where((c, index) => index != i).Distinct().Skip(1).Any())
					{
						continue;
					}
					incrementCount += 1;
				}

				for (var i = Math.Min(incrementCount, size - 1); i >= 0; i--)
				{
					randomSources[i] = source.Randomize(rng).ToArray();
				}
				current = randomSources.Select((rs, i) => rs != null ? rs[counters[i]] : default(T)).ToArray();
				if (allowDuplicates || current.Distinct(equalityComparer).Count() == size) yield return current;

			}
		}
	}
}
