/*
 * Holds lockbox and lockbox quality definitions read from config, plus one world lockbox
 * definition and its model. LoadDefs reads the "lockboxes" and "lockboxqualities" sections and the
 * optional world lockbox section. Init then builds the model from saved state using that
 * definition, so it must follow LoadDefs. Dispose drops everything. CreateLockbox resolves a def's
 * quality, loads that quality's prefab asynchronously, instantiates it and passes the initialized
 * Lockbox to a callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Core.AssetManager;

using gs;
using gs.log;
using gs.data;

using Kitty.Utils;
using Kitty.DataModel;
using Kitty.GameStates.World;


namespace Kitty.Managers
{
    public static class LockboxManager
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        private static Dictionary<string, LockboxDef> lockboxDefs = new Dictionary<string, LockboxDef>();
        private static Dictionary<string, LockboxQualityDef> lockboxQualityDefs = new Dictionary<string, LockboxQualityDef>();

        public static WorldLockboxDef WorldLockboxDef { get; private set; }
        public static WorldLockboxModel WorldLockboxModel { get; private set; }

        /// <summary>
        /// The same key names the world lockbox section in both config and saved state.
        /// </summary>
        private const string WORLD_LOCKBOX_DEF_PATH = "worldlockbox";
        private const string WORLD_LOCKBOX_STATE_PATH = "worldlockbox";

        public static void LoadDefs()
        {
            IDictionary<string, object> allLockboxesDefs = gs.data.Data.Get<IDictionary<string, object>>(KittyDataManager.Config, "lockboxes");
            foreach (string lockboxId in allLockboxesDefs.Keys)
            {
                lockboxDefs.Add(lockboxId, new LockboxDef(lockboxId));
            }

            allLockboxesDefs = gs.data.Data.Get<IDictionary<string, object>>(KittyDataManager.Config, "lockboxqualities");
            foreach (string lockboxQualityId in allLockboxesDefs.Keys)
            {
                lockboxQualityDefs.Add(lockboxQualityId, new LockboxQualityDef(lockboxQualityId));
            }

            // Opt returns null when the section is absent, and that null is passed on to the
            // WorldLockboxDef constructor.
            WorldLockboxDef = new WorldLockboxDef(gs.data.Data.Opt<IDictionary<string, object>>(KittyDataManager.Config, WORLD_LOCKBOX_DEF_PATH, null));
        }

        public static void Init()
        {
            // With no saved world lockbox state, the model starts from a fresh empty object.
            IDictionary<string, object> worldLockboxState = gs.data.Data.GetOSD<IDictionary<string, object>>(KittyDataManager.State, WORLD_LOCKBOX_STATE_PATH, (Dictionary<string, object>)gs.data.Data.Obj());
            WorldLockboxModel = new WorldLockboxModel(worldLockboxState, WorldLockboxDef);
            WorldLockboxModel.Init();
        }

        public static void Dispose()
        {
			WorldLockboxModel = null;
			WorldLockboxDef = null;
            // Clearing lets a later LoadDefs add the same ids without Add throwing on duplicates.
            lockboxDefs.Clear();
            lockboxQualityDefs.Clear();
        }

        /// <summary>
        /// Create's a lockbox using the lockbox quality prefab assetId
        /// </summary>
        public static void CreateLockbox(LockboxDef lockboxDef, Action<Lockbox> lockBoxCreatedAction)
        {
            // On a null def the callback is never invoked, so callers get no result at all.
            if (lockboxDef == null)
            {
                logger.Warn("LockboxDef was null!");
                return;
            }

            // The callback runs only once the asset has loaded, not during this call; the quality
            // def is looked up again inside it to get the same asset id.
            AssetManager.Instance.LoadAssetAsync(GetLockboxQualityDef(lockboxDef.QualityId).PrefabAssetId, (loadProxy) =>
            {
                // The Lockbox is initialized with its def before it reaches the caller's callback.
                var lockbox = AssetManager.Instance.Instantiate<GameObject>(GetLockboxQualityDef(lockboxDef.QualityId).PrefabAssetId).GetComponent<Lockbox>();
                lockbox.Init(lockboxDef);
                lockBoxCreatedAction(lockbox);
            }, null, false);
        }

        public static void CreateLockbox(string lockboxId, Action<Lockbox> lockBoxCreatedAction)
        {
            // Unknown or empty ids log a warning and return here without invoking the callback.
            LockboxDef lockboxDef = GetLockboxDef(lockboxId);
            if (lockboxDef == null)
            {
                logger.Warn("Could not load LockboxDef with id '{0}'!", lockboxId);
                return;
            }

            CreateLockbox(lockboxDef, lockBoxCreatedAction);
        }

        public static LockboxDef GetLockboxDef(string id)
        {
            // Null is rejected before TryGetValue, which throws ArgumentNullException on a null
            // key; empty ids also return null.
            if (String.IsNullOrEmpty(id))
                return null;

            LockboxDef def;
            if (lockboxDefs.TryGetValue(id, out def))
                return def;

            return null;
        }

        public static LockboxQualityDef GetLockboxQualityDef(string id)
        {
            // Same guard as GetLockboxDef: null and empty ids return null instead of reaching
            // TryGetValue.
            if (String.IsNullOrEmpty(id))
                return null;

            LockboxQualityDef def;
            if (lockboxQualityDefs.TryGetValue(id, out def))
                return def;

            return null;
        }
    }
}
