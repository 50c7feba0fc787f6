using System;
using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// Small helpers on plain objects and lists.
	/// </summary>
	public static class ObjectUtils
	{
		/// <summary>
		/// The index of the first item equal to value, or -1 (also for no list).
		/// </summary>
		public static int IndexOf<T>(IList<T> list, T value)
		{
			if (list == null)
			{
				return -1;
			}
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < list.Count; i++)
			{
				if (comparer.Equals(list[i], value))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The value as T: as it is when it is a T, else converted (numbers, strings, booleans, enums by name or number).
		/// Throws InvalidCastException or FormatException when it cannot be converted.
		/// </summary>
		public static T ChangeType<T>(object value)
		{
			if (value is T)
			{
				return (T)value;
			}
			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (value == null)
			{
				if (type.IsValueType && type == typeof(T))
				{
					throw new InvalidCastException("null cannot be converted to " + type.Name);
				}
				return default(T);
			}
			if (type.IsEnum)
			{
				return (T)(value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value));
			}
			return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// False for null and for a destroyed Unity object.
		/// </summary>
		public static bool IsNotNull(object obj)
		{
			UnityEngine.Object unityObject = obj as UnityEngine.Object;
			if (!ReferenceEquals(unityObject, null))
			{
				return unityObject != null;
			}
			return obj != null;
		}

		/// <summary>
		/// A new list holding the items (an empty list for none).
		/// </summary>
		public static List<T> ToNewList<T>(IEnumerable<T> items)
		{
			return items == null ? new List<T>() : new List<T>(items);
		}
	}
}
