using System;
using System.Collections.Generic;
using gs.data;

namespace Core.Types
{
	/// <summary>
	/// Reading and writing maps of definitions kept in data: each entry of the map at path is made into a T (and
	/// written back from one) by the given function.
	/// </summary>
	public static class DictionarySerialization
	{
		/// <summary>The map at path in data, its values made by create; empty when there is none.</summary>
		public static IDictionary<string, T> Deserialize<T>(this object data, string path, Func<object, T> create)
		{
			Dictionary<string, T> result = new Dictionary<string, T>();
			IDictionary<string, object> map = Data.Opt<IDictionary<string, object>>(data, path, null);
			if (map != null)
			{
				foreach (KeyValuePair<string, object> kvp in map)
				{
					result[kvp.Key] = create(kvp.Value);
				}
			}
			return result;
		}

		/// <summary>Writes the map at path in data, each value written by serialize; an empty map is removed instead.</summary>
		public static void Serialize<T>(this IDictionary<string, T> value, object data, string path, Func<T, object> serialize)
		{
			if (value == null || value.Count == 0)
			{
				Data.Del(data, path);
				return;
			}
			Dictionary<string, object> map = new Dictionary<string, object>();
			foreach (KeyValuePair<string, T> kvp in value)
			{
				map[kvp.Key] = serialize(kvp.Value);
			}
			Data.Set(data, path, map);
		}
	}
}
