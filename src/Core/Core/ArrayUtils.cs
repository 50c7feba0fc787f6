using System.Collections.Generic;
using System.Linq;
using Core.JSON;

namespace Core
{
	/// <summary>
	/// Array helpers for the JSON-like trees of the player's state.
	/// </summary>
	public static class ArrayUtils
	{
		public static bool IsNullOrEmpty<T>(T[] array)
		{
			return array == null || array.Length == 0;
		}

		/// <summary>
		/// The maps of the items (IMappable.ToMap), as a list that can be stored in the state; null for null.
		/// </summary>
		public static List<object> ToMappedArray<T>(this IEnumerable<T> source) where T : IMappable
		{
			if (source == null)
			{
				return null;
			}
			return source.Select(item => item == null ? null : (object)item.ToMap()).ToList();
		}
	}
}
