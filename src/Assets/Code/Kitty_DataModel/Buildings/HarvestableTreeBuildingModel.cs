/*
 * Models a tree building whose growth stage, growth timer id and collectible sub-models all live
 * in the building's state dictionary. CacheGSData loads these into fields, drops the old start
 * timestamp entry, and rebuilds one HarvestableTreeCollectibleModel for each entry under
 * "collectibles". Each setter updates its cached field and writes the same value back to state;
 * enum values are stored by name. Each collectible model is bound to its own sub-dictionary and
 * tracks whether it can be collected.
 */
namespace Kitty.DataModel.Buildings {
    using System.Collections.Generic;

    using gs.data;

    using Kitty.Managers;

    public class HarvestableTreeBuildingModel : BaseBuildingModel {
        /// <summary>
        /// Saved as the member name through ToString and read back with Enum.Parse. Renaming a
        /// member makes older saved values fail to parse.
        /// </summary>
        public enum GrowingStates {
            not_grown,
            growing,
            ready_to_harvest,
        }

        public const string GROWTH_TIMER_ID     = "growth_timer_id";
        [System.Obsolete("Only used to clean up old saved data now. Don't use this.")]
        public const string START_TIMESTAMP_KEY = "start_ts";
        public const string GROWING_STATE_KEY   = "growing_state";
        public const string COLLECTIBLES_KEY    = "collectibles";

        /// <summary>
        /// Mirrors of values in state. CacheGSData fills them, and the property setters keep them
        /// and state in step.
        /// </summary>
        string cachedGrowthTimerId = null;
        GrowingStates growingState;

        List<HarvestableTreeCollectibleModel> collectibleModels = new List<HarvestableTreeCollectibleModel>();

        public HarvestableTreeBuildingModel(string id, IDictionary<string, object> state) : base(id, state) {
        }

        protected override void CacheGSData() {
            base.CacheGSData();

            TryGetStateProperty(GROWTH_TIMER_ID, out cachedGrowthTimerId);
            // Removes the legacy start timestamp key from saved data every time state is cached.
            TryDeleteStateProperty<long>(START_TIMESTAMP_KEY);

            string growingStateString = null;
            TryGetStateProperty(GROWING_STATE_KEY, out growingStateString);
            // A missing or empty value means not_grown. Any other string must match a
            // GrowingStates name exactly, or Enum.Parse throws.
            if(string.IsNullOrEmpty(growingStateString)) {
                growingState = GrowingStates.not_grown;
            } else {
                growingState = (GrowingStates)System.Enum.Parse(typeof(GrowingStates), growingStateString);
            }

            Dictionary<string, object> collectibleDataDict;
            TryGetStateProperty(COLLECTIBLES_KEY, out collectibleDataDict);
            // Each entry becomes a model keyed by the entry's key. A value that is not a
            // Dictionary<string, object> reaches Init as null because of the as cast.
            if(collectibleDataDict != null) {
                foreach(KeyValuePair<string, object> pair in collectibleDataDict) {
                    HarvestableTreeCollectibleModel model = new HarvestableTreeCollectibleModel();
                    model.Init(pair.Key, pair.Value as Dictionary<string, object>);
                    collectibleModels.Add(model);
                }
            }
        }

        /// <summary>
        /// First ensures the collectibles dictionary exists, then stores a fresh empty dictionary
        /// at collectibles.&lt;id&gt;. The new model is bound to that same dictionary, so writes
        /// through the model land in the building state. Reusing an id adds a second model to the
        /// list, and GetCollectibleModel returns the first one.
        /// </summary>
        public HarvestableTreeCollectibleModel CreateCollectibleModel(string id) {
            if(!Data.Has(State, COLLECTIBLES_KEY)) {
                SetStateProperty(COLLECTIBLES_KEY, new Dictionary<string, object>());
            }

            string path = string.Format("{0}.{1}", COLLECTIBLES_KEY, id);

            Dictionary<string, object> stateData = new Dictionary<string, object>();
            SetStateProperty(path, stateData);

            HarvestableTreeCollectibleModel collectibleModel = new HarvestableTreeCollectibleModel();
            collectibleModel.Init(id, stateData);
            collectibleModels.Add(collectibleModel);
            return collectibleModel;
        }

        /// <summary>
        /// Linear search that returns the first model with a matching id, or null when there is
        /// none.
        /// </summary>
        public HarvestableTreeCollectibleModel GetCollectibleModel(string id) {
            foreach(HarvestableTreeCollectibleModel model in collectibleModels) {
                if(model.Id == id) {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the whole collectibles entry from state and empties the cached list, so the two
        /// stay consistent.
        /// </summary>
        public void DeleteCollectibleModels() {
            Data.Del(State, COLLECTIBLES_KEY);
            collectibleModels.Clear();
        }

        #region Public Properties

        public GrowingStates GrowingState {
            get {
                return growingState;
            }
            set {
                growingState = value;
                SetStateProperty(GROWING_STATE_KEY, growingState.ToString());
            }
        }

        public List<HarvestableTreeCollectibleModel> CollectibleModels {
            get {
                return collectibleModels;
            }
        }

        public string GrowthTimerId {
            get {
                return cachedGrowthTimerId;
            }
            set {
                cachedGrowthTimerId = value;
                SetStateProperty(GROWTH_TIMER_ID, cachedGrowthTimerId);
            }
        }

        #endregion
    }

    public class HarvestableTreeCollectibleModel : BaseModel {
        public enum CollectibleStates {
            NOT_COLLECTIBLE,
            COLLECTIBLE,
        }

        public const string COLLECTIBLE_STATE_KEY = "state";

        string id;
        CollectibleStates cachedCollectibleState;

        /// <summary>
        /// Must run before the model is used. It binds the model to the given dictionary, then
        /// reads state from it through CacheGSData.
        /// </summary>
        public void Init(string id, IDictionary<string, object> stateData) {
            this.id = id;
            this.stateData = stateData;
            CacheGSData();
        }

        protected override void CacheGSData() {
            base.CacheGSData();

            string collectibleStateString = null;
            TryGetStateProperty(COLLECTIBLE_STATE_KEY, out collectibleStateString);
            // Goes through the property setter rather than the field, so NOT_COLLECTIBLE is also
            // written into state when nothing was stored.
            if(string.IsNullOrEmpty(collectibleStateString)) {
                CollectibleState = CollectibleStates.NOT_COLLECTIBLE;
            } else {
                cachedCollectibleState = (CollectibleStates)System.Enum.Parse(typeof(CollectibleStates), collectibleStateString);
            }
        }

        public CollectibleStates CollectibleState {
            get {
                return cachedCollectibleState;
            }
            set {
                cachedCollectibleState = value;
                SetStateProperty(COLLECTIBLE_STATE_KEY, cachedCollectibleState.ToString());
            }
        }

        public string Id {
            get {
                return id;
            }
        }
    }
}
