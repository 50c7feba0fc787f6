/*
 * Lists, picks, counts and parses the values of an enum type. Every method builds its list from
 * Enum.GetValues, so values come in the order that method returns. The string lookups compare each
 * value's ToString name exactly and case-sensitively, and take the first match.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Core
{
	/// <summary>
	/// Class containing utility methods relating to enums
	/// </summary>
	public static class EnumUtils
	{

		public static List<T> GetValues<T>(List<T> ignoreList = null)
		{
			var values = new List<T>((T[])Enum.GetValues(typeof(T)));
			if (null == ignoreList || ignoreList.Count == 0 || ignoreList.Count >= values.Count)
				return values;

			var filteredValues = new List<T>(values.Count - ignoreList.Count);
			foreach (var val in values)
			{
				if (!ignoreList.Contains(val))
				{
					filteredValues.Add(val);
				}
			}
			return filteredValues;
		}


		// returns a random enum value
		public static T GetRandomEnumValue<T>()
		{
			var values = GetValues<T>();

			// With int arguments, Random.Range excludes its upper bound, so any index from 0 to
			// Count - 1 can be chosen.
			return values[UnityEngine.Random.Range(0, values.Count)];

		}

		static public T GetLastEnumValue<T>()
		{
			var values = GetValues<T>();
			// This is the last value in Enum.GetValues order, which follows the underlying values
			// rather than declaration order.
			return values[values.Count - 1];
		}

		static public int GetEnumLength<T>()
		{
			return GetValues<T>().Count;
		}

		public static T Parse<T>(string stringValue, bool ignoreCase = false) where T : struct
		{
			// Unlike StringToEnum, this throws when the name does not match, and it also accepts
			// numeric strings.
			return (T)Enum.Parse(typeof(T), stringValue, ignoreCase);
		}

		public static T StringToEnum<T>(string stringValue, T defaultValue)
		{
			var list = EnumUtils.GetValues<T>();
			var index = defaultValue;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].ToString().CompareTo(stringValue) == 0)
				{
					index = list[i];
					break;
				}

			}
			return index;
		}

		public static bool StringToEnum<T>(string stringValue, T defaultValue, out T value)
		{
			var list = EnumUtils.GetValues<T>();
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].ToString().CompareTo(stringValue) == 0)
				{
					value = list[i];
					return true;
				}

			}
			// On no match, the out value is defaultValue and the result is false. This lets
			// callers tell a real match of the default apart from a fallback.
			value = defaultValue;
			return false;
		}

		public static bool IsValidEnumValue<T>(string stringValue)
		{
			var list = EnumUtils.GetValues<T>();
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].ToString().CompareTo(stringValue) == 0)
				{
					return true;
				}
			}
			return false;
		}
	}
}
