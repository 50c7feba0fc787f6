/*
 * Null-or-empty checks for lists, using LINQ Any so that a null list counts as empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Core
{
	public static class IListUtils
	{
		public static bool IsNullOrEmpty<T>(IList<T> source)
		{
			return source == null || !source.Any();
		}

		public static bool IsNotEmpty<T>(IList<T> source)
		{
			return !IsNullOrEmpty<T>(source);
		}
	}
}
