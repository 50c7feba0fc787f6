using System.Collections.Generic;
using gs.data;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// JSON-like maps kept in PlayerPrefs under a key, as JSON text.
	/// </summary>
	public static class PlayerPrefUtils
	{
		/// <summary>
		/// The map stored under key, or a new empty map when there is none (or the text is not a map).
		/// </summary>
		public static IDictionary<string, object> GetDataObj(string key)
		{
			string text = PlayerPrefs.GetString(key, string.Empty);
			if (!string.IsNullOrEmpty(text))
			{
				try
				{
					IDictionary<string, object> map = Data.As(gs.data.JSON.Parse(text));
					if (map != null)
					{
						return map;
					}
				}
				catch (System.Exception e)
				{
					Debug.LogWarning(string.Format("PlayerPrefUtils - the value of '{0}' is not JSON: {1}", key, e.Message));
				}
			}
			return new Dictionary<string, object>();
		}

		public static void SetDataObj(string key, IDictionary<string, object> data)
		{
			PlayerPrefs.SetString(key, data.Stringify());
		}
	}
}
