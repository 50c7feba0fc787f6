/*
 * Loads, tracks and unloads scroll games by id, one load at a time. LaunchGame validates the id,
 * builds a ScrollGameInstance in loadingGame with its SGData, and starts an async load of the
 * game's definition. OnGameDataLoaded attaches the definition, a model over saved or fresh state
 * and a driver, then loads the game's assets. OnGameAssetsLoaded loads the 3D scene additively
 * when it is in the build. OnViewsLoaded then creates the 2D view, finds the 3D view, initializes
 * the instance and moves it into loadedGames. A failed definition or asset load raises
 * GameLoadFailedEvent and unloads the pending game with its asset loads. EndGame tears a loaded
 * game down.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.util;
using Kitty.GameStates.World;
using Core;
using Core.AssetManager;
using UnityEngine;
using Kitty.Managers;
using gs.data;
using Kitty.GameStates.World.UI.Buildings;
using UnityEngine.SceneManagement;

namespace Kitty.ScrollGame
{
    public static class SGLauncher
    {
        #region CONSTANTS

        static readonly gs.log.Logger logger = LoggerFactory.GetLogger("Kitty.ScrollGame.SGLauncher");


        /// <summary>
        /// maps gameId to SGData class
        /// </summary>
        static readonly Dictionary<string, Type> GAME_DATA = new Dictionary<string, Type>
        {
            {"fishing", typeof (FishingSGData)},
        };

        /// <summary>
        /// The set of valid game ids: VerifyGameId accepts only these keys, and OnGameDataLoaded
        /// picks the driver type from here.
        /// </summary>
        static readonly Dictionary<string, Type> GAME_DRIVERS = new Dictionary<string, Type>
        {
            {"fishing", typeof (ReactiveSGDriver)},
            {"christmas", typeof (ContinuousSGDriver)}
        };

        #endregion


        #region PUBLIC DATA MEMBERS

        /// <summary>
        /// Raised with a null sender when the definition or asset load fails; a missing 2D view
        /// does not raise it.
        /// </summary>
        public static event EventHandler<SGLauncherEventArgs> GameLoadFailedEvent;

        public class SGLauncherEventArgs : EventArgs
        {
            public SGLauncherEventArgs(string gameId)
            {
                GameId = gameId;
            }

            public string GameId { get; private set; }
        }

        #endregion


        #region PUBLIC METHODS

        /// <summary>
        /// With saveGame, returns the entry stored under the game id in persisted state, creating
        /// an empty one first if absent; otherwise returns a new empty dictionary that is not
        /// stored.
        /// </summary>
        public static Dictionary<string, object> GetStateData(string gameId, bool saveGame)
        {
            if (saveGame)
            {
                if (!Data.Has(KittyDataManager.State, gameId))
                {
                    Data.Set(KittyDataManager.State, gameId, Data.Obj());
                }
                return Data.Get<Dictionary<string,object>>(KittyDataManager.State, gameId);
            }
            else
            {
                return Data.Obj();
            }
        }

        public static void LaunchGame(string gameId, IScrollGameAction scrollGameAction, PropertyContainer additionalData = null)
        {
			WorldUI.Instance.HideHud(true, true, true);

            //verification
            if (!VerifyGameId(gameId))
            {
                logger.Error("Invalid gameId: {0}", gameId);
                return;
            }

	        // A game already loaded, or any game still loading, blocks a new launch, so only one
	        // load runs at a time.
	        if (loadedGames.ContainsKey(gameId))
	        {
				logger.Error("Game: {0} is alreadyed loaded", gameId);
				return;
			}

            if (loadingGame != null)
            {
                logger.Error("Another game ({0}) is loading", loadingGame.GameId);
                return;
            }

            //launch
            loadingGame = new ScrollGameInstance(gameId, scrollGameAction);
            SGData gameData;
            if (GAME_DATA.ContainsKey(gameId))
            {
                // Created by reflection from the mapped type, which needs a parameterless
                // constructor.
                gameData = Activator.CreateInstance(GAME_DATA[loadingGame.GameId]) as SGData;
            }
            else
            {
                gameData = new SGData();
            }
            gameData.AddAdditionalData(additionalData);
            loadingGame.AddData(gameData);
            AssetManager assetManager = AssetManager.Instance;

            string gameDefAssetId = SGScriptableObject.GetScriptableObjectAssetId(loadingGame.GameId);

            // The proxy is kept so FreeActiveData can unload the definition later.
            activeGameDataLoadProxy = assetManager.LoadAssetAsync(
                gameDefAssetId,
                OnGameDataLoaded,
                OnGameDataLoadFailure);
        }

        static void OnGameDataLoaded(AssetLoadProxy assetLoadProxy)
        {
            // Fetched by the same asset id the load used.
            SGScriptableObject gameDef = AssetManager.Instance.Get<SGScriptableObject>(SGScriptableObject.GetScriptableObjectAssetId(loadingGame.GameId));
            loadingGame.GameData.AddDef(gameDef);

            //create model and attach it to gameDef
            SGModel gameModel = new SGModel(GetStateData(loadingGame.GameId, gameDef.SaveProgress));
            loadingGame.GameData.AddModel(gameModel);

            //create driver
            SGDriver driver = Activator.CreateInstance(GAME_DRIVERS[loadingGame.GameId]) as SGDriver;
            loadingGame.AddDriver(driver);

            var gameAssets = loadingGame.GameData.GetGameAssets() as List<string>;
            AssetManager assetManager = AssetManager.Instance;
            // Second load; its proxy is kept separately so both loads can be released.
            activeGameAssetsLoadProxy = assetManager.LoadAssetsAsync(gameAssets, OnGameAssetsLoaded, OnGameAssetsLoadFailure);
        }

        static void OnGameDataLoadFailure(AssetLoadError assetLoadError)
        {
            logger.Error("Failed to load game data");
            DispatchLoadFailureEvent(loadingGame.GameId);
            UnloadActive();
        }

        static void OnGameAssetsLoaded(AssetLoadProxy assetLoadProxy)
        {
            // A View3DAssetId that is not a scene in the build skips scene loading and goes
            // straight to view creation.
            if (SceneUtils.IsSceneInBuild(loadingGame.GameData.GameDef.View3DAssetId))
            {
                //create views
                string sceneName = loadingGame.GameData.GameDef.View3DAssetId;
                if (SceneManager.GetSceneByName(sceneName).isLoaded)
                {
                    OnViewsLoaded();
                }
                else
                {
                    SceneManager.sceneLoaded += OnSceneLoaded;
                    SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                }
            }
            else
            {
                OnViewsLoaded();
            }
        }

        static void OnGameAssetsLoadFailure(AssetLoadError assetLoadError)
        {
            logger.Error("Failed to load game assets");
            DispatchLoadFailureEvent(loadingGame.GameId);
            UnloadActive();
        }

        static bool VerifyGameId(string gameId)
        {
            if (!GAME_DRIVERS.ContainsKey(gameId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unsubscribes on the first sceneLoaded raised after subscribing, then continues to view
        /// creation.
        /// </summary>
        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            OnViewsLoaded();
        }

        /// <summary>
        /// Final load step. A null 2D view unloads the pending game. Otherwise the views are
        /// attached, Init runs, and the instance moves from loadingGame to loadedGames, which frees
        /// the slot for another launch.
        /// </summary>
        static void OnViewsLoaded()
        {
            string gameUiAssetId = loadingGame.GameData.GameDef.View2DAssetId;
            SGView2D view2d = WorldUI.Instance.CreateScrollGameView2D(gameUiAssetId);
            if (view2d == null)
            {
                logger.Error("View2D: {0} can not be loaded game", gameUiAssetId);
                UnloadActive();
                return;
            }
            loadingGame.AddView2D(view2d);
            // FindObjectOfType returns the first SGView3D found, or null when no loaded scene
            // holds one.
            SGView3D view3d = UnityEngine.Object.FindObjectOfType<SGView3D>();
            loadingGame.AddView3D(view3d);

            //init
            loadingGame.Init();

            //add to active
            loadedGames.Add(loadingGame.GameId, loadingGame);
            loadingGame = null;
        }

        /// <summary>
        /// Unloads the named game and releases the tracked asset loads; unknown ids are logged and
        /// ignored.
        /// </summary>
        public static void EndGame(string gameId)
        {
            if (!loadedGames.ContainsKey(gameId))
            {
                logger.Error("Game with id: {0} is not loaded", gameId);
                return;
            }
            UnloadGame(loadedGames[gameId]);
            FreeActiveData();
        }

        #endregion


        #region PRIVATE METHODS

        /// <summary>
        /// Failure cleanup: unloads the pending instance if there is one and frees both asset
        /// loads.
        /// </summary>
        static void UnloadActive()
        {
            if (loadingGame != null)
            {
                UnloadGame(loadingGame);
                loadingGame = null;
            }
            FreeActiveData();
        }

        /// <summary>
        /// Destroys the 2D view, and unloads the 3D scene when it is a loaded scene in the build.
        /// It then disposes the instance and removes it from loadedGames; for a pending game,
        /// Remove finds no entry.
        /// </summary>
        static void UnloadGame(ScrollGameInstance gameInstance)
        {
            string gameId = gameInstance.GameId;
            if (!VerifyGameId(gameId))
            {
                logger.Error("Invalid gameId: {0}", gameId);
                return;
            }

            if (gameInstance.View2D != null)
            {
                UnityEngine.Object.Destroy(gameInstance.View2D.gameObject);
            }

            if (gameInstance.GameData != null && gameInstance.GameData.GameDef != null &&
                SceneUtils.IsSceneInBuild(gameInstance.GameData.GameDef.View3DAssetId))
            {
                if (SceneManager.GetSceneByName(gameInstance.GameData.GameDef.View3DAssetId).isLoaded)
                {
                    SceneManager.UnloadSceneAsync(gameInstance.GameData.GameDef.View3DAssetId);
                }
            }

            gameInstance.Dispose();
            loadedGames.Remove(gameId);
        }

        static void DispatchLoadFailureEvent(string gameId)
        {
            if (GameLoadFailedEvent != null)
            {
                GameLoadFailedEvent(null, new SGLauncherEventArgs(gameId));
            }
        }

        /// <summary>
        /// The proxies are single static fields, so this releases the loads of the most recent
        /// launch.
        /// </summary>
        static void FreeActiveData()
        {
            if (activeGameDataLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(activeGameDataLoadProxy.LoadId);
                activeGameDataLoadProxy = null;
            }

            if (activeGameAssetsLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(activeGameAssetsLoadProxy.LoadId);
                activeGameAssetsLoadProxy = null;
            }
        }

        #endregion



        /// <summary>
        /// Keyed by game id; holds only games that finished loading.
        /// </summary>
        static Dictionary<string, ScrollGameInstance> loadedGames = new Dictionary<string, ScrollGameInstance>();
        /// <summary>
        /// Set from LaunchGame until OnViewsLoaded or cleanup; while non-null it blocks other
        /// launches, and the load callbacks read it.
        /// </summary>
        static ScrollGameInstance loadingGame;

        static AssetLoadProxy activeGameDataLoadProxy;
        static AssetLoadProxy activeGameAssetsLoadProxy;


        /// <summary>
        /// Returns null for a game that is not loaded, otherwise the catch data from its model.
        /// </summary>
        public static Dictionary<string, int> GetCatchData(string gameId)
        {
	        if (!loadedGames.ContainsKey(gameId))
	        {
				return null;
	        }
	        return loadedGames[gameId].GameData.GameModel.CatchData;
        }
    }
}
