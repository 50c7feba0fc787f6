using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace gs.data
{
    /// <summary>
    /// Reads and writes values in JSON-like trees: maps (IDictionary&lt;string, object&gt;), lists (IList&lt;object&gt;)
    /// and plain values, as JSON.Parse makes them (numbers are long or double). A path is a dotted list of keys,
    /// "world.worlds.default"; a numeric key indexes a list ("orders.0.id"); an empty path is the tree itself.
    /// A path is missing when a key is absent or its value is null.
    ///
    /// Values are converted to the type asked for: numbers, bools and strings between each other, enums from
    /// their name or number, IList&lt;T&gt; / List&lt;T&gt; / T[] element by element, Dictionary&lt;string, T&gt; value
    /// by value. A value that already has the type asked for is returned as it is (a map or list read this way
    /// is the live node of the tree).
    ///
    /// The methods are extension methods on object too: with "using gs.data;" a caller writes
    /// state.Opt&lt;int&gt;("account.level", 0), state.Set("a.b", 1), obj.Stringify() (JSON).
    ///
    /// Deltas (ApplyDelta) are lists of changes applied in order. Each change is a list:
    ///   [path, value]  sets the value at path (missing maps on the way are created);
    ///   [path]         deletes the value at path.
    /// The path "" stands for the whole tree: ["", {...}] replaces it and [""] empties it.
    /// Example: [["account.level", 3], ["world.orders"]].
    /// </summary>
    public static class Data
    {
        /// <summary>The value at path as T, or dflt when the path is missing or its value is not a T.</summary>
        public static T Opt<T>(this object data, string path, T dflt = default(T))
        {
            object value;
            object converted;
            if (!TryFind(data, path, out value) || value == null || !TryConvert(value, typeof(T), out converted))
            {
                return dflt;
            }
            return (T)converted;
        }

        /// <summary>The value at path as it is, or dflt when the path is missing.</summary>
        public static object Opt(this object data, string path, object dflt = null)
        {
            object value;
            if (!TryFind(data, path, out value) || value == null)
            {
                return dflt;
            }
            return value;
        }

        /// <summary>The value at path as T; throws a DataError when the path is absent or the value is not a T.</summary>
        public static T Get<T>(this object data, string path)
        {
            object value;
            if (!TryFind(data, path, out value))
            {
                throw new DataError("Missing property", path);
            }
            object converted;
            if (!TryConvert(value, typeof(T), out converted))
            {
                throw new DataError("Cannot read " + Describe(value) + " as " + typeof(T).Name, path);
            }
            return (T)converted;
        }

        /// <summary>True when the path holds a value (not null).</summary>
        public static bool Has(this object data, string path)
        {
            object value;
            return TryFind(data, path, out value) && value != null;
        }

        /// <summary>True when the path holds a value that can be read as T.</summary>
        public static bool Has<T>(this object data, string path)
        {
            object value;
            object converted;
            return TryFind(data, path, out value) && value != null && TryConvert(value, typeof(T), out converted);
        }

        /// <summary>Sets the value at path, creating the missing maps on the way. Index Count of a list appends.</summary>
        public static void Set<T>(this object data, string path, T value)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new DataError("Cannot set the root of a tree", path);
            }
            string[] keys = path.Split('.');
            object node = data;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                object child;
                if (!TryGetChild(node, keys[i], out child) || child == null)
                {
                    child = new Dictionary<string, object>();
                    PutChild(node, keys[i], child, path);
                }
                node = child;
            }
            PutChild(node, keys[keys.Length - 1], value, path);
        }

        /// <summary>Deletes the value at path (a list closes the gap). Returns false when there was nothing there.</summary>
        public static bool Del(this object data, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new DataError("Cannot delete the root of a tree", path);
            }
            int dot = path.LastIndexOf('.');
            object parent = data;
            if (dot >= 0 && !TryFind(data, path.Substring(0, dot), out parent))
            {
                return false;
            }
            string key = path.Substring(dot + 1);

            IDictionary<string, object> map = parent as IDictionary<string, object>;
            if (map != null)
            {
                return map.Remove(key);
            }
            IDictionary plainMap = parent as IDictionary;
            if (plainMap != null)
            {
                bool found = plainMap.Contains(key);
                plainMap.Remove(key);
                return found;
            }
            IList list = parent as IList;
            int index;
            if (list != null && TryIndex(key, list.Count, out index))
            {
                try
                {
                    list.RemoveAt(index);
                }
                catch (NotSupportedException e)
                {
                    throw new DataError("Cannot delete from a fixed-size list: " + e.Message, path);
                }
                return true;
            }
            return false;
        }

        /// <summary>Get Or Set Default: the value at path as T; when the path is missing, dflt is set there and returned.</summary>
        public static T GetOSD<T>(this object data, string path, T dflt)
        {
            object value;
            if (!TryFind(data, path, out value) || value == null)
            {
                Set(data, path, dflt);
                return dflt;
            }
            object converted;
            if (!TryConvert(value, typeof(T), out converted))
            {
                throw new DataError("Cannot read " + Describe(value) + " as " + typeof(T).Name, path);
            }
            return (T)converted;
        }

        /// <summary>A new map from key/value pairs: Obj("a", 1, "b", 2).</summary>
        public static Dictionary<string, object> Obj(params object[] keyValues)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (keyValues == null)
            {
                return result;
            }
            if (keyValues.Length % 2 != 0)
            {
                throw new ArgumentException("Obj takes key/value pairs; got " + keyValues.Length + " arguments");
            }
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                string key = keyValues[i] as string ?? Convert.ToString(keyValues[i], CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("Obj: the key at argument " + i + " is empty");
                }
                result[key] = keyValues[i + 1];
            }
            return result;
        }

        /// <summary>A new list of the given items.</summary>
        public static List<object> Arr(params object[] items)
        {
            return items == null ? new List<object>() : new List<object>(items);
        }

        /// <summary>The value as a map, or null when it is not one.</summary>
        public static IDictionary<string, object> As(object data)
        {
            return data as IDictionary<string, object>;
        }

        /// <summary>A deep copy: maps and lists are copied all the way down, plain values are shared.</summary>
        public static T Clone<T>(T data)
        {
            object copy = CloneValue(data);
            if (copy == null)
            {
                return default(T);
            }
            if (copy is T)
            {
                return (T)copy;
            }
            object converted;
            if (!TryConvert(copy, typeof(T), out converted))
            {
                throw new DataError("Cannot clone " + Describe(data) + " as " + typeof(T).Name, string.Empty);
            }
            return (T)converted;
        }

        /// <summary>
        /// Applies a delta (see the class comment) to data and returns the resulting tree: data itself, changed in
        /// place, or the new root when the delta replaces it. A null data is taken as an empty map. Returns null
        /// when the delta is not a list of [path] / [path, value] changes, or a change cannot be applied (a path
        /// through a plain value); changes before such a one stay applied.
        /// </summary>
        public static IDictionary<string, object> ApplyDelta(IDictionary<string, object> data, IList<object> delta)
        {
            IDictionary<string, object> root = data ?? new Dictionary<string, object>();
            if (delta == null)
            {
                return root;
            }
            foreach (object entry in delta)
            {
                IList<object> change = entry as IList<object>;
                if (change == null || change.Count < 1 || change.Count > 2 || !(change[0] is string))
                {
                    return null;
                }
            }
            foreach (object entry in delta)
            {
                IList<object> change = (IList<object>)entry;
                string path = (string)change[0];
                if (path.Length == 0)
                {
                    if (change.Count == 1)
                    {
                        root = new Dictionary<string, object>();
                        continue;
                    }
                    root = CloneValue(change[1]) as IDictionary<string, object>;
                    if (root == null)
                    {
                        return null;
                    }
                    continue;
                }
                try
                {
                    if (change.Count == 2)
                    {
                        Set(root, path, CloneValue(change[1]));
                    }
                    else
                    {
                        Del(root, path);
                    }
                }
                catch (DataError)
                {
                    return null;
                }
            }
            return root;
        }

        // ------------------------------------------------------------------
        // Paths

        static bool TryFind(object data, string path, out object value)
        {
            value = data;
            if (data == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }
            string[] keys = path.Split('.');
            for (int i = 0; i < keys.Length; i++)
            {
                if (!TryGetChild(value, keys[i], out value))
                {
                    value = null;
                    return false;
                }
            }
            return true;
        }

        static bool TryGetChild(object node, string key, out object child)
        {
            child = null;
            IDictionary<string, object> map = node as IDictionary<string, object>;
            if (map != null)
            {
                return map.TryGetValue(key, out child);
            }
            IDictionary plainMap = node as IDictionary;
            if (plainMap != null)
            {
                if (!plainMap.Contains(key))
                {
                    return false;
                }
                child = plainMap[key];
                return true;
            }
            IList list = node as IList;
            int index;
            if (list != null && TryIndex(key, list.Count, out index))
            {
                child = list[index];
                return true;
            }
            IList<object> genericList = node as IList<object>;
            if (genericList != null && TryIndex(key, genericList.Count, out index))
            {
                child = genericList[index];
                return true;
            }
            return false;
        }

        static void PutChild(object node, string key, object value, string path)
        {
            try
            {
                IDictionary<string, object> map = node as IDictionary<string, object>;
                if (map != null)
                {
                    map[key] = value;
                    return;
                }
                IDictionary plainMap = node as IDictionary;
                if (plainMap != null)
                {
                    plainMap[key] = value;
                    return;
                }
                IList<object> genericList = node as IList<object>;
                IList list = node as IList;
                int count = genericList != null ? genericList.Count : list != null ? list.Count : -1;
                int index;
                if (count >= 0 && TryIndex(key, count + 1, out index))
                {
                    if (genericList != null)
                    {
                        if (index == count)
                        {
                            genericList.Add(value);
                        }
                        else
                        {
                            genericList[index] = value;
                        }
                    }
                    else if (index == count)
                    {
                        list.Add(value);
                    }
                    else
                    {
                        list[index] = value;
                    }
                    return;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e is NotSupportedException)
            {
                throw new DataError("Cannot set '" + key + "': " + e.Message, path);
            }
            throw new DataError("Cannot set '" + key + "' in " + Describe(node), path);
        }

        static bool TryIndex(string key, int count, out int index)
        {
            return int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < count;
        }

        static object CloneValue(object value)
        {
            if (value == null || value is string)
            {
                return value;
            }
            IDictionary<string, object> map = value as IDictionary<string, object>;
            if (map != null)
            {
                Dictionary<string, object> copy = new Dictionary<string, object>(map.Count);
                foreach (KeyValuePair<string, object> kvp in map)
                {
                    copy[kvp.Key] = CloneValue(kvp.Value);
                }
                return copy;
            }
            IDictionary plainMap = value as IDictionary;
            if (plainMap != null)
            {
                Dictionary<string, object> copy = new Dictionary<string, object>(plainMap.Count);
                foreach (DictionaryEntry entry in plainMap)
                {
                    copy[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = CloneValue(entry.Value);
                }
                return copy;
            }
            IEnumerable list = value as IEnumerable;
            if (list != null && (value is IList || value is IList<object>))
            {
                List<object> copy = new List<object>();
                foreach (object item in list)
                {
                    copy.Add(CloneValue(item));
                }
                return copy;
            }
            return value;
        }

        static string Describe(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is IDictionary<string, object> || value is IDictionary)
            {
                return "a map";
            }
            if (value is IList || value is IList<object>)
            {
                return "a list";
            }
            return "'" + value + "' (" + value.GetType().Name + ")";
        }

        // ------------------------------------------------------------------
        // Conversion

        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return TryConvert(value, underlying, out result);
            }
            if (type.IsEnum)
            {
                return TryConvertEnum(value, type, out result);
            }
            bool scalar = value is IConvertible && !(value is IEnumerable && !(value is string));
            if (type == typeof(string))
            {
                if (!scalar)
                {
                    return false;
                }
                result = Convert.ToString(value, CultureInfo.InvariantCulture);
                return true;
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (!scalar)
                {
                    return false;
                }
                try
                {
                    result = Convert.ChangeType(value is Enum ? Convert.ToInt64(value) : value, type, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return false;
                }
            }
            if (type.IsArray)
            {
                List<object> items;
                if (!TryItems(value, type.GetElementType(), out items))
                {
                    return false;
                }
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                result = array;
                return true;
            }
            if (!type.IsGenericType)
            {
                return false;
            }
            Type definition = type.GetGenericTypeDefinition();
            Type[] arguments = type.GetGenericArguments();
            if (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>)
                || definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>)
                || definition == typeof(IReadOnlyCollection<>))
            {
                List<object> items;
                if (!TryItems(value, arguments[0], out items))
                {
                    return false;
                }
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(arguments[0]));
                foreach (object item in items)
                {
                    list.Add(item);
                }
                result = list;
                return true;
            }
            if ((definition == typeof(Dictionary<,>) || definition == typeof(IDictionary<,>)
                || definition == typeof(IReadOnlyDictionary<,>)) && arguments[0] == typeof(string))
            {
                IDictionary map = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(arguments));
                IDictionary<string, object> source = value as IDictionary<string, object>;
                IDictionary plainSource = value as IDictionary;
                if (source == null && plainSource == null)
                {
                    return false;
                }
                IEnumerable entries = source != null ? (IEnumerable)source : ToEntries(plainSource);
                foreach (object entry in entries)
                {
                    string key;
                    object item;
                    if (entry is KeyValuePair<string, object>)
                    {
                        key = ((KeyValuePair<string, object>)entry).Key;
                        item = ((KeyValuePair<string, object>)entry).Value;
                    }
                    else
                    {
                        key = Convert.ToString(((DictionaryEntry)entry).Key, CultureInfo.InvariantCulture);
                        item = ((DictionaryEntry)entry).Value;
                    }
                    object converted;
                    if (!TryConvert(item, arguments[1], out converted))
                    {
                        return false;
                    }
                    map[key] = converted;
                }
                result = map;
                return true;
            }
            return false;
        }

        static List<object> ToEntries(IDictionary map)
        {
            List<object> list = new List<object>();
            IDictionaryEnumerator e = map.GetEnumerator();
            while (e.MoveNext()) list.Add(e.Entry);
            return list;
        }

        static bool TryItems(object value, Type elementType, out List<object> items)
        {
            items = null;
            IEnumerable source = value as IEnumerable;
            if (source == null || value is string || value is IDictionary || value is IDictionary<string, object>)
            {
                return false;
            }
            items = new List<object>();
            foreach (object item in source)
            {
                object converted;
                if (!TryConvert(item, elementType, out converted))
                {
                    items = null;
                    return false;
                }
                items.Add(converted);
            }
            return true;
        }

        static bool TryConvertEnum(object value, Type type, out object result)
        {
            result = null;
            string name = value as string;
            if (name != null)
            {
                long number;
                if (long.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    result = Enum.ToObject(type, number);
                    return true;
                }
                try
                {
                    result = Enum.Parse(type, name, true);
                    return true;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            if (value is Enum || value is long || value is int || value is short || value is byte || value is sbyte
                || value is uint || value is ushort || value is ulong)
            {
                result = Enum.ToObject(type, Convert.ToInt64(value));
                return true;
            }
            if (value is double || value is float || value is decimal)
            {
                double number = Convert.ToDouble(value);
                if (Math.Floor(number) != number)
                {
                    return false;
                }
                result = Enum.ToObject(type, (long)number);
                return true;
            }
            return false;
        }
    }
}
