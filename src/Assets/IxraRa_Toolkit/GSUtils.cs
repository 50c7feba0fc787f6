/*
 * Extension methods over loosely typed data objects, built on the gs.data Has, Get, Set and Del
 * path accessors. Get variants expect the path to exist. Opt variants check Has first and return a
 * caller default when it fails. The list and dictionary helpers turn the stored object-typed
 * collections into typed ones by casting each element, and the Set helpers do the reverse before
 * writing.
 */
using gs.data;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace Core
{
  public static class GSUtils
  {
    /// <summary>
    /// The selector runs only when Has reports the path; otherwise defaultValue is returned
    /// untouched.
    /// </summary>
    public static TResult Opt<TSource, TResult>(this object obj, string path, Func<TSource, TResult> selector, TResult defaultValue = default(TResult))
      => !obj.Has<TSource>(path) ? defaultValue : selector(obj.Get<TSource>(path));

    public static TResult Opt<TResult>(this object obj, string path, Func<object, TResult> selector, TResult defaultValue = default(TResult))
      => obj.Opt<object, TResult>(path, selector, defaultValue);

    public static TResult Get<TSource, TResult>(this object obj, string path, Func<TSource, TResult> selector)
      => selector(obj.Get<TSource>(path));

    public static TResult Get<TResult>(this object obj, string path, Func<object, TResult> selector)
      => obj.Get<object, TResult>(path, selector);

    public static List<T> GetTypedList<T>(this object obj, string path)
    {
      List<object> asStrings = obj.Get<List<object>>(path);
      // A null result from Get becomes a DataError carrying the whole object's string form and the
      // path.
      if (asStrings == null)
      {
        throw new DataError($"Missing property: j={obj.Stringify()}", path);
      }
      var ret = new List<T>();
      for (int i=0; i<asStrings.Count; ++i)
      {
        // Each element is cast directly, so an element not of type T throws InvalidCastException
        // rather than being skipped or converted.
        ret.Add((T)asStrings[i]);
      }
      return ret;
    }

    public static List<T> GetTypedListDefault<T>(this object obj, string path, List<T> defaultList)
    {
      List<object> asStrings = obj.Opt(path, new List<object>());
      // A missing list and an empty list both return defaultList itself, the same instance the
      // caller passed.
      if (asStrings.Count == 0)
      {
        return defaultList;
      }
      var ret = new List<T>();
      for (int i=0; i<asStrings.Count; ++i)
      {
        ret.Add((T)asStrings[i]);
      }
      return ret;
    }

    public static T[] ToArray<T>(this object obj, Func<object, T> selector)
      => ((IList<object>)obj).Select(selector).ToArray();

    public static T[] GetArray<T>(this object obj, string path, Func<object, T> selector)
      => obj.Get<IList<object>>(path).ToArray(selector);

    public static T[] OptArray<T>(this object obj, string path, Func<object, T> selector, T[] defaultValue = null)
      => !obj.Has<IList<object>>(path) ? defaultValue : obj.GetArray(path, selector);

    public static void SetTypedList<T>(this object obj, string path, List<T> value)
    {
      // A null value writes nothing and leaves any existing entry at path in place.
      if (value == null)
      {
        return;
      }
      List<object> converted = new List<object>();
      for (int i=0; i<value.Count; ++i)
      {
        converted.Add(value[i]);
      }
      obj.Set<List<object>>(path, converted);
    }

    public static Dictionary<string, T> GetTypedDictionary<T>(this object obj, string path)
      where T : class
    {
      Dictionary<string, object> asDict = obj.Get<Dictionary<string, object>>(path);
      if (asDict == null)
      {
        throw new DataError($"Missing property: j={obj.Stringify()}", path);
      }
      var ret = new Dictionary<string, T>();
      foreach (KeyValuePair<string, object> kvp in asDict)
      {
        ret.Add(kvp.Key, (T)kvp.Value);
      }
      return ret;
    }

    public static Dictionary<string, long> GetDictionaryLong(this object obj, string path)
    {
      Dictionary<string, object> asDict = obj.Get<Dictionary<string, object>>(path);
      if (asDict == null)
      {
        throw new DataError($"Missing property: j={obj.Stringify()}", path);
      }
      var ret = new Dictionary<string, long>();
      foreach (KeyValuePair<string, object> kvp in asDict)
      {
        // Boxed longs are unboxed directly; other numbers go through Convert.ToInt64, so a stored
        // int 5 gives 5 and a double 2.6 rounds to 3.
        long val = (kvp.Value is long) ? (long)kvp.Value : Convert.ToInt64(kvp.Value);
        ret.Add(kvp.Key, val);
      }
      return ret;
    }

    /// <summary>
    /// Keys are kept as they are and each value passes through selector; a missing dictionary
    /// yields defaultValue, which is null unless given.
    /// </summary>
    public static Dictionary<string, T> OptDictionary<T>(this object obj
      , string path
      , Func<object, T> selector
      , Dictionary<string, T> defaultValue = null)
      => !obj.Has<IDictionary<string, object>>(path)
          ? defaultValue
          : obj.Get<IDictionary<string, object>>(path).ToDictionary(kvp => kvp.Key, kvp => selector(kvp.Value));

    public static void SetTypedDictionary<T>(this object obj
      , string path
      , Dictionary<string, T> value)
    {
      if (value == null)
      {
        return;
      }
      Dictionary<string, object> converted = new Dictionary<string, object>();
      foreach (KeyValuePair<string, T> kvp in value)
      {
        converted.Add(kvp.Key, kvp.Value);
      }
      obj.Set<Dictionary<string, object>>(path, converted);
    }

    public static bool Set<T>(this object obj, string path, T value, Func<T, bool> omitCondition)
    {
      // When omitCondition holds, the key is deleted instead of written, so a condition v => v ==
      // 0 keeps zero values out of the data; the return says whether a value was stored.
      if (omitCondition(value))
      {
        obj.Del(path);
        return false;
      }
      obj.Set(path, value);
      return true;
    }
  }
}
