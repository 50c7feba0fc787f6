using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
	public static class DictionaryUtils
	{
		/// <summary>
		/// Keys already present win: matching items are skipped, and for keys repeated within items
		/// only the first is kept. A null items argument does nothing.
		/// </summary>
		public static void AddRange<T, S>(this IDictionary<T, S> source, IEnumerable<KeyValuePair<T, S>> items)
		{
			if (items == null)
			{
				return;
			}
			foreach (var item in items)
			{
				if (!source.ContainsKey(item.Key))
				{
					source.Add(item);
				}
			}
		}

		public static bool IsNullOrEmpty<TKey, TValue>(IDictionary<TKey, TValue> dict)
		{
			return dict == null || !dict.Any();
		}

		public static bool IsNotEmpty<TKey, TValue>(IDictionary<TKey, TValue> dict)
		{
			return !IsNullOrEmpty(dict);
		}

		public static Dictionary<string, object> ToMapOrNull<TKey, TValue>(this IDictionary<TKey, TValue> source,
				Func<TKey, string> keySelector,
				Func<TValue, object> valueSelector)
		{
			// A null source gives null rather than an empty map. ToDictionary throws if two keys
			// map to the same string.
			return source == null ? null : source.ToDictionary(kvp => keySelector(kvp.Key), kvp => valueSelector(kvp.Value));
		}

		/// <summary>Convert a dictionary into a Map (i.e. Dictionary&lt;string, object>)</summary>
		/// <remarks>
		/// 	<para>This method creates a new `Dictionary` where each key is the result of
		/// 	`keySelector` applied to each item in the source dictionary, and the corresponding
		/// 	value is the result of `valueSelector` applied to each item in the source.</para>
		/// 	<para>The `key` __must__ be a string.</para>
		/// 	<para>The `value` can be any object.  If the `valueSelector` is not specified, it
		/// 	defaults to an identity function, which has the signature `static object Identity(TValue x)`.</para>
		/// </remarks>
		/// <param name="source">A dictionary of arbitrary types to be be converted into a Map.</param>
		/// <param name="valueSelector">(Optional)  A function that, when given a value of type `TValue`, returns the
		/// 	corresponding `object` value that should be stored in the dictionary.</param>
		public static Dictionary<string, object> ToMapOrNull<TValue>(this IDictionary<string, TValue> source,
				Func<TValue, object> valueSelector = null)
		{
			valueSelector = valueSelector ?? (x => x); // identity function
			return source == null ? null : source.ToDictionary(kvp => kvp.Key, kvp => valueSelector(kvp.Value));
		}

		/// <summary>Create an ordered Dictionary with optional keys</summary>
		/// <remarks>
		/// 	<para>This function takes a list of object literals that contains
		/// 	both a name, a value and an optional flag for the value, of the form
		/// 	`"name", value, optional`.
		/// 	The returned dictionary has keys of type `string` and values of type `object`.
		/// 	The values are inserted into the dictionary only if optional is false.</para>
		/// 	<para>This is used mostly to construct an attribute map for telemetry events,
		/// 	and conditionally define attributes to value.</para>
		/// </remarks>
		/// <param name="args">The optional args.  The length of this list must be a multiple of 3.</param>
		public static Dictionary<string, object> ObjOpt(params object[] args)
		{
			// Args are triples of name, value and a skip flag. ObjOpt("a", 1, false, "b", 2, true)
			// gives { a: 1 }. A non-string name or non-bool flag throws on the cast, and a
			// repeated name throws on Add.
			if (args.Length % 3 != 0)
				throw new ArgumentException("args length must be a multiple of 3", "args");
			var dict = new Dictionary<string, object>();
			for (int i = 0; i < args.Length; i += 3)
				if (!(bool)args[i + 2])
					dict.Add((string)args[i], args[i + 1]);
			return dict;
		}
	}
}
