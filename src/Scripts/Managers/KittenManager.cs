/*
 * Keeps a registry of kitten characters keyed by id, backed by the kittens section of the world's
 * saved state. LoadView reads that section and builds one kitten per stored id through
 * CreateKitten. CreateKitten resolves the character definition, picks the component and model
 * types from the kitten type, and creates or reuses the id's state entry. It then instantiates the
 * shared prefab and initializes it. kittenModelMap and kittenMap are filled together and cleared
 * together by UnloadView, and Dispose also drops the cached prefab. CreateKitten relies on
 * LoadView having set stateData first.
 */
using gs.data;
using gs.log;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.Managers
{
    public static class KittenManager
    {
        public const string KITTEN_KEY = "kittens";

        public const string KITTEN_PREFAB_PATH = "Runtime/Characters/KittenContainer";

        /// <summary>
        /// The kittens dictionary taken from the world state, where each key is a kitten id and
        /// each value is that kitten's own data dictionary. It stays null until LoadView runs.
        /// </summary>
        private static IDictionary<string, object> stateData;

        private static Dictionary<string, BaseKittenModel> kittenModelMap = new Dictionary<string, BaseKittenModel>();

        private static Dictionary<string, Kitten> kittenMap = new Dictionary<string, Kitten>();

        /// <summary>
        /// Template loaded by the first CreateKitten call and reused for every later instance until
        /// Dispose.
        /// </summary>
        private static GameObject kittenPrefabGO;

        /// <summary>
        /// Component added to the instantiated prefab for each kitten type. A kitten type missing
        /// here makes CreateKitten log an error and return null.
        /// </summary>
        private static Dictionary<KittenType, Type> kittenComponentMap = new Dictionary<KittenType, Type>()
        {
            { KittenType.Bonus, typeof(Kitten) },
            { KittenType.Harvestable, typeof(HarvestableKitten) },
        };

        /// <summary>
        /// Model class built with Activator from (id, data), so each listed type needs a
        /// constructor taking those two arguments.
        /// </summary>
        private static Dictionary<KittenType, Type> kittenModelTypeMap = new Dictionary<KittenType, Type>()
        {
            { KittenType.Bonus, typeof(BonusKittenModel) },
            { KittenType.Harvestable, typeof(HarvestableKittenModel) },
        };

        static Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

        #region IDisposableView

        public static void LoadView(World world)
        {
            //Fetches stateful data for kittens.
            stateData = Data.GetOSD<IDictionary<string, object>>(world.Model.State, KITTEN_KEY, new Dictionary<string, object>());

            // Each id here is already a key of stateData, so CreateKitten takes its existing-entry
            // branch and never adds to the dictionary while it is being enumerated.
            foreach (var id in stateData.Keys)
                CreateKitten(id);
        }

        public static void UnloadView()
        {
            // Only the scene objects and the lookup maps are released. stateData and the cached
            // prefab stay, so a later LoadView or CreateKitten can reuse them.
            foreach (var kitten in kittenMap.Values)
            {
                kitten.Dispose();
                UnityEngine.Object.Destroy(kitten.gameObject);
            }

            kittenModelMap.Clear();

            kittenMap.Clear();

        }

        public static void Dispose()
        {
            UnloadView();

            UnityEngine.Object.Destroy(kittenPrefabGO);
            kittenPrefabGO = null;
        }

        #endregion

        #region CRUD

        public static Kitten CreateKitten(string id, Action<string> onKittenLoaded = null)
        {
            // Check if it already exist.
            if (kittenMap.ContainsKey(id))
            {
                // A repeated id creates nothing new. A bonus kitten gains one level (level 2
                // becomes 3), and any other model is returned unchanged. onKittenLoaded is not
                // attached in this branch.
                if (kittenMap[id].KittenModel is BonusKittenModel)
                    (kittenMap[id].KittenModel as BonusKittenModel).CurrentLevel += 1;
                return kittenMap[id];
            }

            // Get kitten definition.
            CharacterDef characterDef = GetCharacterDef(id);
            if (characterDef == null)
            {
                logger.Error("No character definition found for kitten {0}.", id);
                return null;
            }

            // Get kitten related types
            Type kittenType;
            if (!kittenComponentMap.TryGetValue(characterDef.KittenType, out kittenType))
            {
                logger.Error("No character type found for {0}.", characterDef.Type.ToString());
                return null;
            }

            Type kittenModelType;
            if (!kittenModelTypeMap.TryGetValue(characterDef.KittenType, out kittenModelType))
            {
                logger.Error("No character model type found for {0}.", characterDef.Type.ToString());
                return null;
            }

            // Load kitten gameobject.
            if (kittenPrefabGO == null)
            {
                kittenPrefabGO = Resources.Load<GameObject>(KITTEN_PREFAB_PATH);
                if (kittenPrefabGO == null)
                {
                    logger.Error("Unable to load kitten template gameobject at {0}.", KITTEN_PREFAB_PATH);
                    return null;
                }
            }

            // Load model.
            IDictionary<string, object> kittenData = null;
            // A new id gets a fresh entry stamped with the current server time and stored in the
            // world state, so a later LoadView recreates it.
            if (!stateData.ContainsKey(id))
            {
                kittenData = new Dictionary<string, object>() { { "creationtimestamp", ServerTimestampManager.NowTimestamp } };
                stateData.Set<IDictionary<string, object>>(id, kittenData);
            }
            else
            {
                kittenData = stateData.Get<IDictionary<string, object>>(id);
            }
            BaseKittenModel kittenModel = Activator.CreateInstance(kittenModelType, id, kittenData) as BaseKittenModel;

            // Instantiate kitten gameobject.
            Kitten kitten = UnityEngine.Object.Instantiate(kittenPrefabGO).AddComponent(kittenType) as Kitten;
            // The callback is attached before Init because Init starts the character load, and
            // completing that load invokes LoadedCallback.
            kitten.LoadedCallback += onKittenLoaded;
            // Init throws when no character definition exists for the model's id, and that
            // exception leaves the kitten out of both maps.
            kitten.Init(kittenModel);
            kitten.transform.parent = WorldManager.CurrentWorld.CharacterContainer;

            // Associate kitten.
            kittenModelMap.Add(id, kittenModel);
            kittenMap.Add(id, kitten);

            return kitten;
        }

        public static CharacterDef GetCharacterDef(string id)
        {
            return ItemManager.GetItemDef<CharacterDef>(id);
        }

        public static CharacterDef GetCharacterDefByBonusId(string id)
        {
            // Returns the first definition whose BonusDefId matches, or null when none does.
            return ItemManager.GetItemDefs<CharacterDef>().FirstOrDefault(characterDef => characterDef.BonusDefId == id);
        }

        public static BaseKittenModel GetKittenModel(string id)
        {
            BaseKittenModel kittenModel = null;
            // Returns null for an id that has not been created or was cleared by UnloadView.
            kittenModelMap.TryGetValue(id, out kittenModel);
            return kittenModel;
        }

        public static Kitten GetKitten(string id)
        {
            Kitten kitten = null;
            kittenMap.TryGetValue(id, out kitten);
            return kitten;
        }

        #endregion
    }
}
