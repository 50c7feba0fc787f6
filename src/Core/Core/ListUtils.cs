using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Utility methods for working with generic List objects.
	/// </summary>
	public static class ListUtils
	{
		/// <summary>
		/// Add a List object without duplication.
		/// </summary>
		/// <param name="source">The List being added to.</param>
		/// <param name="other">The List object to try to add without duplication.</param>
		public static void AddUniqueRange<T>(this List<T> source, List<T> other )
		{
			if(other == null){
				return;
			}
			
			// Because source grows as items are added, values repeated within other are added only
			// once.
			for (int i = 0; i < other.Count; i++){
				if (!source.Contains(other[i])){
					source.Add(other[i]);
				}
			}
		}
		
		public static void AddUnique<T>(this List<T> source, T item )
		{
			// Uses the default equality comparer for T.
			if (!source.Contains(item)){
				source.Add(item);
			}
		}
	}
}
