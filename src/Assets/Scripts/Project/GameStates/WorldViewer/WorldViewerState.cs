/*
 * Drives a world-viewing game state from registration to teardown. OnInit registers a new world
 * model under a fresh instance id, collects its asset ids and retains any that are already loaded.
 * OnEnter builds the world view, subscribes to global and offerwall events, starts offerwall
 * polling, then releases that retain. OnExit unloads the views and disposes the world under the
 * same id. Subclasses supply the world's state dictionary and can add model asset keys. Offer
 * rewards reach the UI as an event that carries a deferred claim function rather than loot that
 * has already been claimed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using Core;
using Core.AssetManager;
using Core.Profiling;
using Kitty.Ads;
using Kitty.AsyncTasks;
using Kitty.Commands;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.GameStates;
using Kitty.GameStates.Loading;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Core.AdManager.Rewards;
using Kitty.GameStates.World.UI;
using Kitty.GameStates.WorldViewer;
using Kitty.GameStates.WorldViewer.UI;
using Kitty.Managers;
using Kitty.Services;
using Kitty.Social;
using Kitty.Social.Clans;
using Kitty.Social.Requests;
using Kitty.Utils;
using UnityEngine;
using Object = System.Object;

namespace Kitty.GameStates {
    public abstract class WorldViewerState <T>: GameState<T>, IEventHandler where T : BaseGameStateContainer {
        #region Data

        /// <summary>
        /// Set by RegisterWorld and reused as the key for LoadWorld in InitializeWorld and
        /// DisposeWorld in OnExit, so all three must see the same value.
        /// </summary>
        protected string worldInstanceId;
        /// <summary>
        /// Supplied by each subclass and handed to WorldManager.RegisterWorld together with the
        /// configs.
        /// </summary>
        public abstract IDictionary<String, Object> State {
            get;
        }

        protected gs.log.Logger logger = gs.LoggerFactory.GetLogger<WorldViewerState<T>>();

        public virtual IDictionary<String, Object> RootConfig {
            get { return Data.Get<IDictionary<String, Object>>(KittyDataManager.Config, "world"); }
        }

        public virtual IDictionary<String, Object> Config {
            // Looks up this world's entry under the root "world" config, for example a worldName
            // of "Main" gives the key path "worlds.main".
            get { return Data.Get<IDictionary<String, Object>>(RootConfig, string.Format("worlds.{0}", WorldName)); }
        }

        public virtual String WorldName {
            // Lowercased so that config keys match however the name was cased in the state data.
            get { return ((String)stateData["worldName"]).ToLower(); }
        }

        public World.World World { get; private set; }

        // asset ids defined by the world JSON (eg bg image, skybox, clouds)
        public List<String> WorldAssetIds { get; private set; }

        #endregion

        /// <summary>
        /// Subscribed in InitializeWorld and unsubscribed in UnloadWorld; each of these events
        /// reaches HandleEvent while the world is loaded.
        /// </summary>
        private string[] globalEvents = new string[]
        {
            "SHOW_WORLD_ACTION_ALERT",
            "HIDE_WORLD_ACTION_ALERT",
            "DISPLAY_AD_OFFERS_UI"
        };

        // used to release the retain on world specific assets once we exit
        // the retained assets allow us to unload the load state without unloading world assets
        private AssetLoadProxy retainedAssetsDuringLoad;
        private OfferwallPoller offerwallPoller;
        private const string OFFERWALL_POLL_INTERVAL_GLOBALS_KEY = "offerwall-poll-interval";
        /// <summary>
        /// Used when the globals have no value under OFFERWALL_POLL_INTERVAL_GLOBALS_KEY.
        /// </summary>
        private const float DEFAULT_OFFERWALL_POLL_INTERVAL_SECONDS = 60;

        protected WorldViewerState() {
        }

        public override void OnInit() {
            SessionProfiler.RecordSample();

            // WorldAssetIds has to be filled before AssetKeysToLoad is read below, because that
            // property appends WorldAssetIds.
            WorldModel world = RegisterWorld();

            WorldAssetIds = new List<string>();
            world.GetAssetIds((string assetId) => {
                WorldAssetIds.Add(assetId);
            });

            // Merges the subclass's model asset keys into the world's own ids and removes
            // duplicates between the two sets.
            WorldAssetIds = WorldAssetIds.Concat(this.GetModelAssetKeysToLoad(world)).Distinct().ToList();

            // Only assets that are already in memory are retained here; the rest are loaded by the
            // normal state loading.
            List<string> assetsAlreadyLoaded = AssetKeysToLoad.Where(assetKey => AssetManager.Instance.FindAsset(assetKey) != null).ToList();
            if(assetsAlreadyLoaded.Count > 0){
                // A failed retain is only logged, and init continues with no retain to release in
                // OnEnter.
                SyncAssetLoadResult loadResult = AssetManager.Instance.RetainAssets(assetsAlreadyLoaded);
                if(loadResult.Success){
                    retainedAssetsDuringLoad = loadResult.AssetLoadProxy;
                } else {
                    retainedAssetsDuringLoad = null;
                    logger.Error("Error retaining assets: {0}: {1}", loadResult.AssetLoadError.AssetKey, loadResult.AssetLoadError.Message);
                }
            }

            base.OnInit();
        }

        public virtual WorldModel RegisterWorld() {
            // Each registration gets a new GUID, so two viewer states never share a world instance
            // key.
            worldInstanceId = Guid.NewGuid().ToString();

            return WorldManager.RegisterWorld(worldInstanceId, Config, State, RootConfig);
        }

        public override void OnEnter() {
            SessionProfiler.RecordSample();

            // The world is built before base.OnEnter and before the retain is released, so
            // retained assets stay referenced until the new views hold them.
            InitializeWorld();

            base.OnEnter();

            if(retainedAssetsDuringLoad != null) {
                AssetManager.Instance.UnloadAssets(retainedAssetsDuringLoad.LoadId);
                retainedAssetsDuringLoad = null;
            }

            // Only starts the track when it is not already playing, so moving between worlds keeps
            // the music going.
            if(!AudioManager.IsMusicPlaying("mus_gameloop")) {
                AudioManager.PlayMusic("mus_gameloop", AudioManager.MusicTransition.CROSSFADE);
            }
        }

        public override void OnExit() {
            base.OnExit();

            // Views and managers are torn down before DisposeWorld removes the model that they
            // read from.
            UnloadWorld();

            WorldManager.DisposeWorld(worldInstanceId);
        }

        public override List<string> AssetKeysToLoad {
            get {
                List<string> result = base.AssetKeysToLoad;

                // WorldAssetIds is filled in OnInit, so this property gives the full list only
                // after OnInit has run.
                result.AddRange(WorldAssetIds);

                // Cell Types
                foreach(CellTypePrefabDef cellType in CellTypeManager.GetCellTypePrefabs()) {
                    result.Add(cellType.AssetId);
                    result.Add(cellType.IconAssetId);
                }

                // Presents pop particles
                for(int i = 3; i <= 5; i++) {
                    result.Add(string.Format("DustPoofParticleSystem{0}", i));
                }

                // Buildings construction effects
                result.AddRange(BuildingConstructionState.GetAssetIds());
                result.Add("BuildingConstructedPresent");

                result.Add("WorldTrain");
                result.Add("WorldTrainCrate");
                result.Add("WorldTimedOrderCrate");

                // Audio
                result.AddRange(AudioManager.GetAssetsToLoad("onstartup")); // add audio prefabs to preload

                //Terrain Set Assets
                result.AddRange(TerrainManager.AssetIdsToLoad);

                //Region Toggle Controller Assets
                result.AddRange(RegionManager.AssetIdsToLoad);

                result.Add("CollectBonusFX");

                //Tooltip Assets
                result.AddRange(TooltipManager.TooltipTypeToAssetIdMap.Values);

                return result;
            }
        }

        /// <summary>
        /// Hook for subclasses, and OnInit merges its result into WorldAssetIds; the default adds
        /// nothing.
        /// </summary>
        protected virtual IEnumerable<string> GetModelAssetKeysToLoad(WorldModel model) {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Receives the global events listed in globalEvents and re-dispatches them on this state.
        /// </summary>
        public void HandleEvent(string eventType, object eventData) {
            // massage the param so that all event handlers can use eventData as their param name
            DispatchEvent(eventType, new PropertyContainer("e", eventData));
        }

        protected override void OnLoaded() {
            SessionProfiler.RecordSample();

            // Preload all the terrain type prefabs to prevent post-init hitching
            TerrainManager.LoadTerrainSets();

            // The terrain sets are loaded before base.OnLoaded runs.
            base.OnLoaded();
        }

        protected virtual void InitializeWorld() {
            SessionProfiler.RecordSample();

            SubscribeToGlobalEvents();

            IAdManager adManager = KittyServices.Ads;

            // play pending offer animations and subscribe for new ones
            if (adManager != null)
            {
                // Play orange buttons if we have pending rewards
                foreach (var reward in adManager.PendingRewards.Where(x => x.AdType == AdType.Offerwall))
                {
                    HandleOfferReward(adManager, reward);
                }
                adManager.NewOfferRewardReceived += OnNewOfferRewardReceived;

                // The interval comes from globals in seconds, falling back to 60.
                offerwallPoller = new OfferwallPoller(adManager, GlobalsManager.Opt(OFFERWALL_POLL_INTERVAL_GLOBALS_KEY, DEFAULT_OFFERWALL_POLL_INTERVAL_SECONDS));
                // The first poll runs at once instead of waiting one full interval.
                offerwallPoller.Start(immediateFirstPoll:true);
            }


            // Initialize the billboarded sprite manager. This creates the container, needed
            // for all sprites, in either 2d or 3d mode.
            BillboardedWorldSpriteManager.Instance.Init();

            //Init world and participating managers
            World = WorldManager.LoadWorld(worldInstanceId, GameObject.Find("WorldContainer").transform);
            CityPropertiesManager.Instance.LoadView(World);
            RegionManager.LoadView(World);
            UntimedOrdersManager.LoadView(World);
            TimedOrdersManager.Instance.LoadView(World);
            WorldTrainsManager.Instance.LoadView();
            PlaceableManager.TryRegisterUnlockedPlaceables();

            //Let the game know that we've fully initialized the world.
            GlobalEventDispatcher.DispatchEvent("WORLD_INITIALIZED", null);

            //Setup collisions on NPC's
            AstarPath.active.Scan();

            CharacterManager.LoadView(World);
            KittenManager.LoadView(World);

            TooltipManager.LoadView();

            RegionManager.InitUnlockFlow();

            // Initialize culling mask layers once everything has been loaded.
            CameraManager.SwitchActiveCamera("world", null);

            SessionProfiler.RecordSample();
        }

        protected virtual void UnloadWorld() {
            // Kittens and characters are unloaded ahead of the world and the managers it uses.
            KittenManager.UnloadView();

            // unload character manager before world
            CharacterManager.UnloadView();
            RegionManager.UnloadView();
            CityPropertiesManager.Instance.UnloadView();
            TimedOrdersManager.Instance.UnloadView();
            UntimedOrdersManager.UnloadView();
            // The Shindigs service may be absent, and its view is only unloaded when it exists.
            if(KittyServices.Shindigs != null) KittyServices.Shindigs.UnloadView();
            WorldManager.UnloadCurrentWorld();

            BillboardedWorldSpriteManager.Instance.Dispose();

            PlaceableManager.UnloadView();

            BuildingManager.UnloadView();

            SocialHelpManager.UnloadView();

            WorldTrainsManager.Instance.UnloadView();

            TooltipManager.UnloadView();
            
            // The poller is only created when an ad manager existed at init, so it may be null
            // here.
            if (offerwallPoller != null) {
                offerwallPoller.Stop();
            }
            
            if (KittyServices.Ads != null) {
                // Removing the handler stops offer rewards from dispatching on this state after
                // exit.
                KittyServices.Ads.NewOfferRewardReceived -= OnNewOfferRewardReceived;
            }

            UnsubscribeFromGlobalEvents();

            // Runs last, once every view has released its references, so their assets can actually
            // be freed.
            Resources.UnloadUnusedAssets();
        }

        private void SubscribeToGlobalEvents() {
            foreach(String globalEvent in globalEvents) {
                GlobalEventDispatcher.Subscribe(globalEvent, this);
            }
        }

        private void UnsubscribeFromGlobalEvents() {
            foreach(String globalEvent in globalEvents) {
                GlobalEventDispatcher.Unsubscribe(globalEvent, this);
            }
        }

        private void OnNewOfferRewardReceived(object sender, NewOfferRewardReceivedEventArgs e)
        {
            HandleOfferReward(sender as IAdManager, e.Reward);
        }
        
        private void HandleOfferReward(IAdManager adManager, AdReward reward)
        {
            // The reward must still be pending, which skips one that was already claimed, for
            // example when a replayed reward also comes through the event.
            if (adManager != null && adManager.PendingRewards.Contains(reward))
            {
                // Nothing is claimed until the event's handler calls this function, so the UI
                // decides when the loot is granted.
                Func<IEnumerable<ClaimedLootModel>> collectReward = () =>
                {
                    // ToArray forces every loot claim to run before the reward is removed from the
                    // pending list, since Select alone is lazy.
                    ClaimedLootModel[] claimedLoots = reward.Loot.Select(loot =>
                            new ClaimedLootModel(loot, LootManager.ClaimLoot(loot, "Offerwall", "Collect", null)))
                        .ToArray();
                    adManager.PendingRewards.Remove(reward);
                    return claimedLoots;
                };
                PropertyContainer propertyContainer = new PropertyContainer("claimFunc", collectReward);
                // Handlers read the claim function under the "claimFunc" key.
                DispatchEvent("OnReceivedOfferReward", propertyContainer);
            }
        }
    }
}
