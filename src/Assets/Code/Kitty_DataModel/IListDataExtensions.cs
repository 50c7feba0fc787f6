/*
 * List counterpart of the dictionary helpers: it stores values projected by a selector as an array
 * at a path, and reads them back the same way.
 */
namespace Kitty.DataModel {
    using System.Collections.Generic;
    using System.Linq;

    using gs.data;

    public static class IListDataExtensions {
        public static void Serialize<TSource>(IList<TSource> source, object data, string path, System.Func<TSource, object> selector) {
            // Null or empty lists delete the path. Deserialize turns a missing path into an empty
            // list through its new List<object>() default.
            if (source == null || source.Count == 0) {
                Data.Del(data, path);
                return;
            }
            Data.Set(data, path, source.Select(selector).ToArray());
        }

        public static IList<TSource> Deserialize<TSource>(object data, string path, System.Func<object, TSource> selector) {
            return Data.Opt<IList<object>>(data, path, new List<object>()).Select(selector).ToList();
        }
    }
}
