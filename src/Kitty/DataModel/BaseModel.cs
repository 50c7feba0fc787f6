using System;
using System.Collections.Generic;
using gs;
using gs.data;
using gs.log;

namespace Kitty.DataModel
{
    /// <summary>
    /// A model of part of the player's state, with an optional part of the configuration behind it.
    /// The state is either a map the model is given (stateData, usually a node of a bigger tree that its owner
    /// keeps) or, when a subclass sets fullStatePath instead, the map at that path of the player's state
    /// (GS.Api.State). Config works the same way with configData / fullConfigPath.
    /// Changes go through SetStateProperty / TryDeleteStateProperty, which write the state in place and raise
    /// ModelChanged so that an owner can store or show the new state.
    /// </summary>
    public abstract class BaseModel
    {
        private static readonly Logger logger = LoggerFactory.GetLogger<BaseModel>();

        protected IDictionary<string, object> configData;
        protected IDictionary<string, object> stateData;
        protected string fullConfigPath;
        protected string fullStatePath;

        /// <summary>Raised after the model's state changed.</summary>
        public event EventHandler ModelChanged;

        /// <summary>The model's state: stateData, else the map at fullStatePath of the player's state (or null).</summary>
        public IDictionary<string, object> State
        {
            get
            {
                if (stateData != null || fullStatePath == null)
                {
                    return stateData;
                }
                Client api = GS.Api;
                if (api == null)
                {
                    logger.Error("No GS client: cannot read state at {0}", fullStatePath);
                    return null;
                }
                return Data.Opt<IDictionary<string, object>>(api.State, fullStatePath, null);
            }
        }

        /// <summary>The model's configuration: configData, else the map at fullConfigPath of the config (or null).</summary>
        public IDictionary<string, object> Config
        {
            get
            {
                if (configData != null || fullConfigPath == null)
                {
                    return configData;
                }
                return BaseDefinition.ReadConfig(fullConfigPath);
            }
        }

        public bool HasStateData
        {
            get { return State != null; }
        }

        /// <summary>Reads the model's properties from its state and config; subclasses override it.</summary>
        protected virtual void CacheGSData()
        {
        }

        /// <summary>Adds the ids of the assets the model's view needs.</summary>
        public virtual void GetAssetIds(Action<string> addAsset)
        {
        }

        /// <summary>The value at key (a dotted path) of State as T; false, with default(T), when missing.</summary>
        public bool TryGetStateProperty<T>(string key, out T value, bool quiet = false)
        {
            return BaseDefinition.TryGetProperty(State, key, out value, quiet, GetType().Name, "state");
        }

        /// <summary>The value at key of Config as T; false, with default(T), when missing.</summary>
        public bool TryGetConfigProperty<T>(string key, out T value, bool quiet = false)
        {
            return BaseDefinition.TryGetProperty(Config, key, out value, quiet, GetType().Name, fullConfigPath ?? "config");
        }

        /// <summary>
        /// Sets key (a dotted path) of State to value, or deletes it when deleteWhen(value) is true (the state
        /// keeps only non-default values), then raises ModelChanged. A model without state gets a new map.
        /// </summary>
        public void SetStateProperty<T>(string key, T value, Func<T, bool> deleteWhen = null)
        {
            if (deleteWhen != null && deleteWhen(value))
            {
                IDictionary<string, object> state = State;
                if (state != null)
                {
                    Data.Del(state, key);
                }
            }
            else
            {
                Data.Set(EnsureState(), key, value);
            }
            DispatchModelChanged();
        }

        /// <summary>Deletes key of State when it holds a T; raises ModelChanged and returns true if it did.</summary>
        public bool TryDeleteStateProperty<T>(string key)
        {
            IDictionary<string, object> state = State;
            if (state == null || !Data.Has<T>(state, key))
            {
                return false;
            }
            Data.Del(state, key);
            DispatchModelChanged();
            return true;
        }

        protected void DispatchModelChanged()
        {
            EventHandler handler = ModelChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private IDictionary<string, object> EnsureState()
        {
            IDictionary<string, object> state = State;
            if (state != null)
            {
                return state;
            }
            if (fullStatePath != null && GS.Api != null)
            {
                state = new Dictionary<string, object>();
                Data.Set(GS.Api.State, fullStatePath, state);
                return state;
            }
            stateData = new Dictionary<string, object>();
            return stateData;
        }
    }
}
