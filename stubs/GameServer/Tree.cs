// Stand-in for the game's server: dotted paths and deltas over plain trees, as the gs client writes them.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
    public static class Tree
    {
        public static Dictionary<string, object> Obj(params object[] keyValues)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                map[(string)keyValues[i]] = keyValues[i + 1];
            }
            return map;
        }

        /// <summary>The value at a dotted path, or null.</summary>
        public static object Get(object data, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return data;
            }
            object node = data;
            foreach (string key in path.Split('.'))
            {
                IDictionary<string, object> map = node as IDictionary<string, object>;
                IList<object> list = node as IList<object>;
                int index;
                if (map != null)
                {
                    if (!map.TryGetValue(key, out node))
                    {
                        return null;
                    }
                }
                else if (list != null && int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index >= 0 && index < list.Count)
                {
                    node = list[index];
                }
                else
                {
                    return null;
                }
            }
            return node;
        }

        public static string Str(object data, string path, string dflt = null)
        {
            object value = Get(data, path);
            return value == null ? dflt : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static long Long(object data, string path, long dflt = 0)
        {
            object value = Get(data, path);
            if (value is long || value is double || value is int)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            long parsed;
            return value is string && long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : dflt;
        }

        public static bool Bool(object data, string path, bool dflt = false)
        {
            object value = Get(data, path);
            return value is bool ? (bool)value : dflt;
        }

        public static Dictionary<string, object> Map(object data, string path)
        {
            return Get(data, path) as Dictionary<string, object>;
        }

        /// <summary>The map at path, created (with the maps on the way) when missing.</summary>
        public static Dictionary<string, object> MapAt(Dictionary<string, object> data, string path)
        {
            Dictionary<string, object> map = Map(data, path);
            if (map == null)
            {
                map = new Dictionary<string, object>();
                Set(data, path, map);
            }
            return map;
        }

        /// <summary>A list of strings from a value that is one string or a list of them.</summary>
        public static List<string> Strings(object value)
        {
            List<string> result = new List<string>();
            if (value is string)
            {
                result.Add((string)value);
            }
            else if (value is IList<object>)
            {
                foreach (object item in (IList<object>)value)
                {
                    if (item != null)
                    {
                        result.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
                    }
                }
            }
            return result;
        }

        /// <summary>Sets the value at path, creating the maps on the way; false when a plain value is in the way.</summary>
        public static bool Set(object data, string path, object value)
        {
            string[] keys = path.Split('.');
            object node = data;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                object child = Get(node, keys[i]);
                if (child == null)
                {
                    IDictionary<string, object> parent = node as IDictionary<string, object>;
                    if (parent == null)
                    {
                        return false;
                    }
                    child = new Dictionary<string, object>();
                    parent[keys[i]] = child;
                }
                else if (!(child is IDictionary<string, object>) && !(child is IList<object>))
                {
                    return false;
                }
                node = child;
            }
            string last = keys[keys.Length - 1];
            IDictionary<string, object> map = node as IDictionary<string, object>;
            if (map != null)
            {
                map[last] = value;
                return true;
            }
            IList<object> list = node as IList<object>;
            int index;
            if (list != null && int.TryParse(last, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index >= 0 && index <= list.Count)
            {
                if (index == list.Count)
                {
                    list.Add(value);
                }
                else
                {
                    list[index] = value;
                }
                return true;
            }
            return false;
        }

        public static void Del(object data, string path)
        {
            int dot = path.LastIndexOf('.');
            object parent = dot < 0 ? data : Get(data, path.Substring(0, dot));
            string key = dot < 0 ? path : path.Substring(dot + 1);
            IDictionary<string, object> map = parent as IDictionary<string, object>;
            if (map != null)
            {
                map.Remove(key);
            }
        }

        /// <summary>
        /// Applies a delta (a list of [path, value] sets and [path] deletions; the path "" is the whole tree) and
        /// returns the new tree, or null when the delta is malformed or cannot be applied.
        /// </summary>
        public static Dictionary<string, object> ApplyDelta(Dictionary<string, object> data, IList<object> delta)
        {
            Dictionary<string, object> root = (Dictionary<string, object>)Json.Clone(data ?? new Dictionary<string, object>());
            if (delta == null)
            {
                return null;
            }
            foreach (object entry in delta)
            {
                IList<object> change = entry as IList<object>;
                if (change == null || change.Count < 1 || change.Count > 2 || !(change[0] is string))
                {
                    return null;
                }
                string path = (string)change[0];
                if (path.Length == 0)
                {
                    root = change.Count == 1 ? new Dictionary<string, object>() : Json.Clone(change[1]) as Dictionary<string, object>;
                    if (root == null)
                    {
                        return null;
                    }
                }
                else if (change.Count == 2)
                {
                    if (!Set(root, path, Json.Clone(change[1])))
                    {
                        return null;
                    }
                }
                else
                {
                    Del(root, path);
                }
            }
            return root;
        }
    }
}
