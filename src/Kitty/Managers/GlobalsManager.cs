using gs;
using gs.data;
using gs.log;

namespace Kitty.Managers
{
    /// <summary>
    /// The game's tunable globals: config "globals.&lt;key&gt;.value" (the layout GSInitAsyncTask and HttpFileTask
    /// read directly). Opt gives a default for a missing global, Get requires it, TryGet tells.
    /// </summary>
    public static class GlobalsManager
    {
        public const string GLOBALS_PATH = "globals";
        public const string VALUE_KEY = "value";

        private static readonly Logger logger = LoggerFactory.GetLogger("Kitty.Managers.GlobalsManager");

        /// <summary>The global as T, or dflt when it is missing or not a T.</summary>
        public static T Opt<T>(string key, T dflt = default(T))
        {
            T value;
            return TryGet(key, out value) ? value : dflt;
        }

        /// <summary>The global as T; throws a gs.data.DataError when it is missing or not a T.</summary>
        public static T Get<T>(string key)
        {
            T value;
            if (!TryGet(key, out value))
            {
                logger.Error("Missing global {0}", key);
                throw new DataError("Missing global", PathOf(key));
            }
            return value;
        }

        public static bool TryGet<T>(string key, out T value)
        {
            value = default(T);
            Client api = GS.Api;
            if (api == null || string.IsNullOrEmpty(key) || !Data.Has<T>(api.Config, PathOf(key)))
            {
                return false;
            }
            value = Data.Get<T>(api.Config, PathOf(key));
            return true;
        }

        private static string PathOf(string key)
        {
            return GLOBALS_PATH + "." + key + "." + VALUE_KEY;
        }
    }
}
