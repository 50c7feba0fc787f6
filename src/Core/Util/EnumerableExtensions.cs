using System;
using System.Collections.Generic;

namespace Core.Util
{
	/// <summary>ForEach for any sequence (arrays and query results), as List&lt;T&gt; has it.</summary>
	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			if (items == null)
			{
				return;
			}
			foreach (T item in items)
			{
				action(item);
			}
		}
	}
}
