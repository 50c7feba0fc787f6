/*
 * Converts between a typed string-keyed dictionary and a plain dictionary stored at a path in a
 * data object, mapping each value through a selector supplied by the caller.
 */
namespace Kitty.DataModel {
    using System.Collections.Generic;
    using System.Linq;

    using gs.data;

    public static class IDictionaryDataExtensions {
        public static void Serialize<TSource>(IDictionary<string, TSource> source, object data, string path, System.Func<TSource, object> selector) {
            // A null or empty source deletes the path instead of storing an empty dictionary.
            if (source == null || !source.Any()) {
                Data.Del(data, path);
                return;
            }
            Data.Set(data, path, source.ToDictionary(kvp => kvp.Key, kvp => {
                return selector(kvp.Value);
            }));
        }

        public static IDictionary<string, TSource> Deserialize<TSource>(object data, string path, System.Func<object, TSource> selector) {
            // When the path is missing, Data.Obj() is used as the source instead, so the result is
            // never null.
            return Data.Opt<IDictionary<string, object>>(data, path, Data.Obj()).ToDictionary(kvp => kvp.Key, kvp => {
                return selector(kvp.Value);    
            });
        }
    }
}
