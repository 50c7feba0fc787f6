using System.Collections.Generic;
using gs;
using gs.data;
using gs.log;

namespace Kitty.DataModel
{
    /// <summary>
    /// A definition read from the game's configuration (GS.Api.Config). A subclass sets fullConfigPath
    /// (its CONFIG_PATH + "." + id) in its constructor and calls CacheGSData(), which reads the map there
    /// (Config) and lets the subclass cache its properties with TryGetConfigProperty. Config is read on first
    /// use too, for definitions that read it lazily.
    /// </summary>
    public abstract class BaseDefinition
    {
        private static readonly Logger logger = LoggerFactory.GetLogger<BaseDefinition>();

        protected string id;
        protected string fullConfigPath;

        private Dictionary<string, object> configData;

        protected BaseDefinition(string id)
        {
            this.id = id;
        }

        public string Id
        {
            get { return id; }
        }

        public string FullConfigPath
        {
            get { return fullConfigPath; }
        }

        /// <summary>The definition's map in the configuration, or null when there is none at fullConfigPath.</summary>
        public Dictionary<string, object> Config
        {
            get
            {
                if (configData == null)
                {
                    configData = ReadConfig(fullConfigPath);
                }
                return configData;
            }
        }

        /// <summary>Reads the configuration at fullConfigPath again; subclasses cache their properties after it.</summary>
        protected virtual void CacheGSData()
        {
            configData = ReadConfig(fullConfigPath);
            // A definition whose config is a list (a curve) reads the list itself.
            if (configData == null && fullConfigPath != null && (GS.Api == null || !Data.Has(GS.Api.Config, fullConfigPath)))
            {
                logger.Error("{0} {1}: no config at {2}", GetType().Name, id, fullConfigPath);
            }
        }

        /// <summary>
        /// The value of a key of Config as T. Returns false, with value set to default(T), when the key is
        /// missing or its value cannot be read as T; that is logged unless quiet.
        /// </summary>
        public bool TryGetConfigProperty<T>(string key, out T value, bool quiet = false)
        {
            return TryGetProperty(Config, key, out value, quiet, GetType().Name, fullConfigPath);
        }

        internal static Dictionary<string, object> ReadConfig(string path)
        {
            if (path == null)
            {
                return null;
            }
            Client api = GS.Api;
            if (api == null)
            {
                logger.Error("No GS client: cannot read config at {0}", path);
                return null;
            }
            return Data.Opt<Dictionary<string, object>>(api.Config, path, null);
        }

        internal static bool TryGetProperty<T>(IDictionary<string, object> data, string key, out T value, bool quiet, string owner, string path)
        {
            if (data != null && Data.Has<T>(data, key))
            {
                value = Data.Get<T>(data, key);
                return true;
            }
            value = default(T);
            if (!quiet)
            {
                logger.Debug("{0} at {1}: no {2} value at '{3}'", owner, path, typeof(T).Name, key);
            }
            return false;
        }
    }
}
