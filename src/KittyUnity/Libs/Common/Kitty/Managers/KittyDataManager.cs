/*
 * Holds the game's config and state dictionaries. Load reads the bundled config0 and state0 text
 * assets through the AssetManager and parses each as JSON. It reports the first missing or
 * unparsable asset to failureCallback, and calls successCallback only when both parse. Config and
 * State return these local copies when OfflineMode is set, and the GS API's live data otherwise.
 * OnStateChangeForced sorts changed state paths into account, inventory or world updates by
 * prefix, then reinitialises the player model, the inventory or the world state to match.
 */
namespace Kitty.Managers
{
    using System;
    using System.Collections.Generic;
    using Core;
    using Core.AssetManager;
    using Core.Profiling;
    using gs;
    using gs.data;
    using Kitty.DataModel;
    using UnityEngine;

    public static class KittyDataManager
    {
        /// <summary>
        /// Public mutable field. When true, Config and State read config0 and state0, which only
        /// Load fills in.
        /// </summary>
        public static bool OfflineMode = false;

        private static gs.log.Logger logger = LoggerFactory.GetLogger<Kitty.Utils.DefaultLogger>();

        private const string state0AssetId   = "state0";
        private const string config0AssetId  = "config0";
        
        private static Dictionary<string, object>             config0;
        private static Dictionary<string, object>             state0;

        //
        // Gets the local config data;
        //
        public static Dictionary<string, object> Config0 => config0;

        public static IDictionary<string, object> Config
        {
            get
            {
                return OfflineMode ? (IDictionary<string, object>)config0 : GS.Api.Config;
            }
        }

        //
        // Gets the internal state0 data;
        //
        public static Dictionary<string, object> State0 => state0;

        public static IDictionary<string, object> State
        {
            get
            {
                // This check only logs. When OfflineMode is false, GS.Api is still read on the
                // next line after the error is logged.
                if (GS.GetAPI(null) == null)
                {
                    logger.Error("GS API is null");
                }
                return OfflineMode ? (IDictionary<string, object>)state0 : GS.Api.State; 
            }
        }

        /// <summary>
        /// Bit flags that OnStateChangeForced combines with |=, so each value is a distinct bit.
        /// For example, Account and Inventory together give 0x05.
        /// </summary>
        enum UpdateTypes
        {
            None      = 0x00,
            Account   = 0x01,
            World     = 0x02,
            Inventory = 0x04,
        }

        public static void Load(Action successCallback, Action<string> failureCallback)
        {
            AssetManager assetManager = AssetManager.Instance;

            List<string> assetBundleIds = new List<string>();
            assetBundleIds.Add(config0AssetId);
            assetBundleIds.Add(state0AssetId);

            // Runs after the bundles load. config0 is found and parsed before state0 is looked at,
            // so a bad config0 returns early and leaves state0 as it was.
            assetManager.LoadAssetsAsync(assetBundleIds, loadProxy =>
            {
                TextAsset config0File = AssetManager.Instance.Instantiate<TextAsset>(config0AssetId);

                if (config0File == null)
                {
                    var message = "Config0 cannot be found";

                    logger.Error(message);

                    if (failureCallback != null)
                        failureCallback(message);

                    return;
                }

                // config0 is assigned before the null check, so a failed parse leaves it null for
                // Config0 and for offline Config.
                config0 = JSON.Parse<Dictionary<string, object>>(config0File.text);

                if (config0 == null)
                {
                    var message = "Config0 cannot be parsed: " + config0File.text;

                    logger.Error(message);

                    if (failureCallback != null)
                        failureCallback(message);

                    return;
                }

                TextAsset state0File = AssetManager.Instance.Instantiate<TextAsset>(state0AssetId);

                if (state0File == null)
                {
                    var message = "State0 cannot be found";

                    logger.Error(message);

                    if (failureCallback != null)
                        failureCallback(message);

                    return;
                }

                state0 = JSON.Parse<Dictionary<string, object>>(state0File.text);

                if (state0 == null)
                {
                    var message = "State0 cannot be parsed: " + state0File.text;

                    logger.Error(message);

                    if (failureCallback != null)
                        failureCallback(message);

                    return;
                }

                if (successCallback != null)
                    successCallback();
            }, null, false);
        }

        public static void Init()
        {
            SessionProfiler.RecordSample();

            GS.Api.OnStateChange += OnStateChange;

            SessionProfiler.RecordSample();
        }

        /// <summary>
        /// Prefixes that mark a path as a world update. They are tested only after the account and
        /// inventory prefixes fail to match.
        /// </summary>
        static List<string> reloadWorldKeys = new List<string>()
        {
            "timewarp",
        };

        const string RELOAD_ACCOUNT_KEY   = "account.";
        const string RELOAD_INVENTORY_KEY = "inventory.";

        public static void ForceDiskCommit()
        {
            // Writes nothing itself and only raises the STATE_FLUSH_REQUESTED global event for its
            // listeners.
            GlobalEventDispatcher.DispatchEvent("STATE_FLUSH_REQUESTED");
        }

        public static void OnStateChange(object sender, EventArgs e)
        {
        }

        private static UpdateTypes HandleStateChange(string path)
        {
            // IndexOf(...) == 0 works as a prefix test, and the first matching rule wins, so each
            // path yields at most one flag. For example, "account.coins" gives Account and
            // "timewarp.end" gives World.
            if (path.IndexOf(RELOAD_ACCOUNT_KEY) == 0)
            {
                return UpdateTypes.Account;
            }
            else if (path.IndexOf(RELOAD_INVENTORY_KEY) == 0)
            {
                return UpdateTypes.Inventory;
            }
            else
            {
                for (var i = 0; i < reloadWorldKeys.Count; i++)
                {
                    if (path.IndexOf(reloadWorldKeys[i]) == 0)
                    {
                        return UpdateTypes.World;
                    }
                }
            }

            return UpdateTypes.None;
        }

        public static void OnStateChangeForced(List<string> paths)
        {
            UpdateTypes actionMask = UpdateTypes.None;

            foreach (string path in paths)
            {
                actionMask |= HandleStateChange(path);
            }

            // The player model is reinitialised on any account change, whatever the current game
            // state.
            if ((actionMask & UpdateTypes.Account) == UpdateTypes.Account)
            {
                PlayerModel.Instance.Init();
            }

            var currentState = GameStates.KittyGameStateController.Instance.CurrentState;

            // World and inventory changes are acted on only in WorldState. A World flag switches
            // to Landing and takes precedence, so the inventory is not reinitialised when both
            // flags are set. For example, paths "timewarp.x" and "inventory.y" give mask 0x06,
            // which leads only to the state change.
            if (currentState is GameStates.World.WorldState)
            {
                if ((actionMask & UpdateTypes.World) == UpdateTypes.World)
                {
                    GameStates.KittyGameStateController.Instance.ChangeState("Landing");
                }
                else if ((actionMask & UpdateTypes.Inventory) == UpdateTypes.Inventory)
                {
                    InventoryManager.Init();
                }
            }
        }
    }
}
