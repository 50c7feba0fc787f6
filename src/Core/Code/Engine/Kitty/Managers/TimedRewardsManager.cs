/*
 * Static registry for timed rewards. LoadDefs reads definitions from config, and Init rebuilds
 * live models from saved state and starts each one. CreateModel takes a fresh id from a saved
 * counter, stores the model's initial data under the state entries path and starts it. CreateModel
 * succeeds only for ids that LoadDefs has loaded. DestroyModel destroys the live model and deletes
 * its saved entry. Dispose clears both in-memory maps but leaves the saved entries and the counter
 * as they are.
 */
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.Utils;

namespace Kitty.Managers {
    public static class TimedRewardsManager {
        //ID of all timedrewards defitions
        public const string CONFIG_PATH = "timedrewards";
        /// <summary>
        /// Config and state use the same root key but are read from separate stores,
        /// KittyDataManager.Config and KittyDataManager.State.
        /// </summary>
        public const string STATE_PATH = "timedrewards";
        public const string STATE_ENTRY_PATH = "entries";

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();
        private static Dictionary<string, TimedRewardDef> timedRewardDefMap = new Dictionary<string, TimedRewardDef>();
        private static Dictionary<string, TimedRewardModel> timedRewardModelMap = new Dictionary<string, TimedRewardModel>();

        /// <summary>
        /// In-memory copy of the counter saved at timedrewards.currentId. It is read in Init and
        /// written back on each change through CurrentId.
        /// </summary>
        private static uint currentId;

        private const string CURRENT_MODEL_ID_PATH = "currentId";
        private const string MODEL_ID_FORMAT = "tr{0}";

        private static string FullEntryPath {
            get { return string.Format("{0}.{1}", STATE_PATH, STATE_ENTRY_PATH); }
        }

        public static void LoadDefs() {
            timedRewardDefMap.Clear();

            Dictionary<string, object> defs = gs.data.Data.Get<Dictionary<string, object>>(
                KittyDataManager.Config, CONFIG_PATH
            );

            foreach (KeyValuePair<string, object> kvp in defs) {
                // The map is cleared first and config keys come from a dictionary, so Add does not
                // hit a duplicate key and a reload replaces every definition.
                timedRewardDefMap.Add(kvp.Key, new TimedRewardDef(kvp.Key));
            }
        }

        public static void Init() {
            timedRewardModelMap.Clear();
            // A missing counter defaults to 0, so the first model created in fresh state gets the
            // id tr0.
            currentId = gs.data.Data.Opt<uint>(KittyDataManager.State, string.Format("{0}.{1}", STATE_PATH, CURRENT_MODEL_ID_PATH), 0);

            Dictionary<string, object> models = gs.data.Data.Opt<Dictionary<string, object>>(KittyDataManager.State, FullEntryPath, null);

            if (models != null) {
                // Create timers for all the persisted data
                foreach (KeyValuePair<string, object> kvp in models) {
                    // A saved entry that is not a map reaches the model as null data, because of
                    // the as cast.
                    var model = new TimedRewardModel(kvp.Key, kvp.Value as IDictionary<string, object>);
                    timedRewardModelMap.Add(kvp.Key, model);
                    model.Begin();
                }
            } else {
                // With no saved entries, an empty map is written so that the entries path exists
                // in state.
                gs.data.Data.Set<Dictionary<string, object>>(KittyDataManager.State, FullEntryPath, new Dictionary<string, object>());
            }
        }

        public static void Dispose() {
            timedRewardDefMap.Clear();
            timedRewardModelMap.Clear();
        }

        public static TimedRewardModel CreateModel(string defId, bool defaultRewardReady) {
            var def = GetDef(defId);
            if (def == null) {
                logger.Error("Cant create model because def is missing for {0}", defId);
                return null;
            }

            var initialData = TimedRewardModel.CreateInitialStateData(defId, defaultRewardReady);
            var model = new TimedRewardModel(GetNextModelId(), initialData);
            // Dictionary.Add throws if a model with this id is already registered.
            timedRewardModelMap.Add(model.Id, model);

            gs.data.Data.Set<Dictionary<string, object>>(KittyDataManager.State, string.Format("{0}.{1}", FullEntryPath, model.Id), initialData);

            model.Begin();

            return model;
        }

        private static string GetNextModelId() {
            // The post-increment formats the current value, then the setter saves value + 1. With
            // 7, the model becomes tr7 and the counter is saved as 8.
            return string.Format(MODEL_ID_FORMAT, CurrentId++);
        }

        public static uint CurrentId {
            get {
                return currentId;
            }

            set {
                // State is written only on a change, so assigning the current value leaves the
                // saved data untouched.
                if (value != currentId) {
                    currentId = value;
                    gs.data.Data.Set<uint>(KittyDataManager.State, string.Format("{0}.{1}", STATE_PATH, CURRENT_MODEL_ID_PATH), currentId);
                }
            }
        }

        public static TimedRewardDef GetDef(string id) {
            TimedRewardDef def;
            if (timedRewardDefMap.TryGetValue(id, out def)) {
                return def;
            }
            return null;
        }

        public static TimedRewardModel GetModel(string id) {
            TimedRewardModel model;
            if (timedRewardModelMap.TryGetValue(id, out model)) {
                return model;
            }
            return null;
        }

        public static void DestroyModel(string id) {
            TimedRewardModel model;
            if (timedRewardModelMap.TryGetValue(id, out model)) {
                // The live model is destroyed before it is removed from the map. The state cleanup
                // below runs even when no live model exists, so a saved entry with no live model
                // is still deleted.
                model.Destroy();
                timedRewardModelMap.Remove(id);
            }

            string path = string.Format("{0}.{1}", FullEntryPath, id);
            if (gs.data.Data.Has<Dictionary<string, object>>(KittyDataManager.State, path)) {
                gs.data.Data.Del(KittyDataManager.State, path);
            }
        }
    }
}
