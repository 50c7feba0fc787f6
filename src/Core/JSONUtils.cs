using System.Globalization;

namespace Core
{
	/// <summary>
	/// Reads and writes values of a JSONObject by path: field names joined with dots ("a.b.c"); a field name
	/// alone for the top level. A missing field, or one that cannot be read as the type asked for, gives the default.
	/// Numbers and booleans written as strings ("12", "true") are read as such.
	/// </summary>
	public static class JSONUtils
	{
		/// <summary>
		/// The JSONObject at path, or null when there is none.
		/// </summary>
		public static JSONObject Json(JSONObject json, string path)
		{
			if (json == null || string.IsNullOrEmpty(path))
			{
				return null;
			}
			JSONObject node = json;
			foreach (string key in path.Split('.'))
			{
				node = node.GetField(key);
				if (node == null)
				{
					return null;
				}
			}
			return node;
		}

		public static string String(JSONObject json, string path, string defaultValue)
		{
			JSONObject node = Json(json, path);
			if (node == null)
			{
				return defaultValue;
			}
			switch (node.type)
			{
				case JSONObject.Type.STRING:
					return node.str;
				case JSONObject.Type.NUMBER:
					return node.useInt ? node.i.ToString(CultureInfo.InvariantCulture) : node.n.ToString(CultureInfo.InvariantCulture);
				case JSONObject.Type.BOOL:
					return node.b ? "true" : "false";
				default:
					return defaultValue;
			}
		}

		public static int Integer(JSONObject json, string path, int defaultValue)
		{
			JSONObject node = Json(json, path);
			if (node == null)
			{
				return defaultValue;
			}
			int parsed;
			if (node.type == JSONObject.Type.NUMBER)
			{
				return node.useInt ? (int)node.i : (int)node.n;
			}
			if (node.type == JSONObject.Type.STRING && int.TryParse(node.str, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
			{
				return parsed;
			}
			return defaultValue;
		}

		public static float Float(JSONObject json, string path, float defaultValue)
		{
			JSONObject node = Json(json, path);
			if (node == null)
			{
				return defaultValue;
			}
			float parsed;
			if (node.type == JSONObject.Type.NUMBER)
			{
				return node.n;
			}
			if (node.type == JSONObject.Type.STRING && float.TryParse(node.str, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
			{
				return parsed;
			}
			return defaultValue;
		}

		public static bool Boolean(JSONObject json, string path, bool defaultValue)
		{
			JSONObject node = Json(json, path);
			if (node == null)
			{
				return defaultValue;
			}
			bool parsed;
			if (node.type == JSONObject.Type.BOOL)
			{
				return node.b;
			}
			if (node.type == JSONObject.Type.STRING && bool.TryParse(node.str, out parsed))
			{
				return parsed;
			}
			return defaultValue;
		}

		/// <summary>
		/// Sets the string at path (creating the objects on the way) and returns the new value's JSONObject.
		/// </summary>
		public static JSONObject Set(JSONObject json, string path, string value)
		{
			return Set(json, path, JSONObject.CreateStringObject(value));
		}

		public static JSONObject Set(JSONObject json, string path, bool value)
		{
			return Set(json, path, new JSONObject(value));
		}

		private static JSONObject Set(JSONObject json, string path, JSONObject value)
		{
			string[] keys = path.Split('.');
			JSONObject node = json;
			for (int k = 0; k < keys.Length - 1; k++)
			{
				JSONObject child = node.GetField(keys[k]);
				if (child == null || child.type != JSONObject.Type.OBJECT)
				{
					child = new JSONObject(JSONObject.Type.OBJECT);
					node.SetField(keys[k], child);
				}
				node = child;
			}
			node.SetField(keys[keys.Length - 1], value);
			return value;
		}
	}
}
