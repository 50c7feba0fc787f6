/*
 * A static registry of WorldModels by name, plus the one currently loaded World. RegisterWorld
 * builds a model once per name. LoadWorld instantiates the registered model's asset, parents it,
 * calls World.Init and records it as CurrentWorld, and UnloadCurrentWorld disposes and destroys
 * it. A world must be registered before it is loaded. Only one CurrentWorld is tracked, so the old
 * world should be unloaded before another is loaded.
 */
using System.Collections.Generic;
using Core.AssetManager;
using gs;
using gs.log;
using Kitty.DataModel;
using gs.data;
using Kitty.GameStates.World;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.Managers
{
    public static class WorldManager
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        private static Dictionary<string, WorldModel> registeredModels = new Dictionary<string, WorldModel>();

        public static World CurrentWorld { get; private set; }
        /// <summary>
        /// Throws NullReferenceException when no world is loaded.
        /// </summary>
        public static WorldModel CurrentWorldModel { get { return CurrentWorld.Model; } }

        public static List<string> WorldNames
        {
            get
            {
                var worldNameList = new List<string>();

                // Builds a new list of the keys under "world.worlds" in the config on every
                // access.
                var worlds = Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "world.worlds");
                foreach (var worldName in worlds.Keys)
                {
                    worldNameList.Add(worldName);
                }

                return worldNameList;
            }
        }

        public static void Dispose()
        {
            if (CurrentWorld != null)
            {
                UnloadCurrentWorld();
            }
        }

        public static WorldModel RegisterWorld(string name, IDictionary<string, object> config, IDictionary<string, object> state, IDictionary<string, object> rootConfig)
        {
            if (registeredModels.ContainsKey(name))
            {
                // An existing model is returned as is, and the new config and state are ignored.
                return registeredModels[name];
            }

            // Combines this world's config and state with the sector and placeable definitions
            // from the root config.
            var model = new WorldModel(
                config,
                state,
                Data.Get<IDictionary<string, object>>(rootConfig, "sectors"),
                Data.Get<IDictionary<string, object>>(rootConfig, "placeables"));
            registeredModels.Add(name, model);
            return model;
        }

        public static void DisposeWorld(string name)
        {
            WorldModel model = null;
            registeredModels.TryGetValue(name, out model);
            if (model != null)
            {
                // Removed before disposing, so lookups never return a disposed model.
                registeredModels.Remove(name);
                model.Dispose();
            }
        }

        public static WorldModel GetRegisteredWorld(string name)
        {
            WorldModel model;
            return registeredModels.TryGetValue(name, out model) ? model : null;
        }

        public static World LoadWorld(string name, Transform parent)
        {
            Core.Profiling.SessionProfiler.RecordSample("WorldManager.LoadWorld");

            if (CurrentWorld != null)
            {
                // Only warns: CurrentWorld is replaced below, and the previous world stays in the
                // scene without being unloaded.
                logger.Warn("Current world is not yet unloaded; behavior of multiple loaded worlds is undefined.");
            }

            if (!registeredModels.ContainsKey(name))
            {
                // Only logs; execution continues, and the indexer below throws
                // KeyNotFoundException for an unregistered name.
                logger.Error("Cannot load an unregistered world: {0}", name);
            }

            var model = registeredModels[name];
            // If the instantiated object is active, World.Awake has already run and found its
            // containers before Init is called.
            var world = AssetManager.Instance.Instantiate<GameObject>(model.AssetId).GetComponent<World>();
            world.transform.SetParent(parent);
            world.Init(model);

            // Set after Init, so CurrentWorld still refers to the previous world, or null, while
            // Init runs.
            CurrentWorld = world;

            Core.Profiling.SessionProfiler.RecordSample("WorldManager.LoadWorld");
            return world;
        }


        public static void UnloadCurrentWorld()
        {
            if (CurrentWorld == null)
            {
                logger.Warn("There is no world currently loaded; no action will be taken.");
                return;
            }

            CurrentWorld.Dispose();
            // Unity's Destroy takes effect at the end of the frame, but CurrentWorld is cleared
            // right away.
            GameObject.Destroy(CurrentWorld.gameObject);
            CurrentWorld = null;
        }
    }
}
