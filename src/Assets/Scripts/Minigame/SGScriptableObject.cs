/*
 * Serialized configuration for one scrolling minigame: view asset ids, energy and scroll settings,
 * tool and audio definitions, and JSON text for chunks and spawn curves. The JSON is parsed only
 * when Chunks or SpawnCurves is first read and is then kept in fields; Chunks rebuilds its
 * ChunkDef dictionary on each read, while SpawnCurves keeps the built one. AllAssets combines
 * chunk assets with the view ids, and SGEnergyDef holds the per-game energy item and how far one
 * unit moves.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Core.Util;
using System.Linq;

namespace Kitty.ScrollGame
{
    public class SGScriptableObject : ScriptableObject
    {
        // the gameId corresponds to the minigame
        [SerializeField]
        public string gameId;

        // prefab of 2d view
        [SerializeField]
        private string view2DAssetId;

        // prefab of 3d view
        [SerializeField]
        private string view3DAssetId;

        // energy settings
        [SerializeField]
        private SGEnergyDef energyDef;

        // should we save progress over time
        [SerializeField]
        private bool saveProgress;

        // how fast we scroll
        [SerializeField]
        private float scrollSpeedUnitsPerSecond;

        [SerializeField]
        private bool ensureTargetsOnScreen;
        [SerializeField]
        private float unitsToScrollOnNoTargets;

        // can we use tools after moving
        [SerializeField]
        private bool disableToolsOnMove;

        // when a tool is used can a player use another tool?
        [SerializeField]
        private bool disableToolsOnUse;

        // should we show the object info marker?
        [SerializeField]
        private bool showUIMarkerOnCatch;

        // the tools available to the player
        [SerializeField]
        public SGToolDef[] sgToolDefs;

        // need to defer the parsing since this is packaged as an asset instead of passed in via the code
        [SerializeField]
        public TextAsset chunkData;
        /// <summary>
        /// Raw parsed chunk JSON. It stays null until Chunks is first read, and also when the text
        /// did not parse to an object, in which case parsing is tried again on the next read.
        /// </summary>
        Dictionary<string, object> chunkObj;

        // need to defer the parsing since this is packaged as an asset instead of passed in via the code
        [SerializeField]
        public TextAsset spawnCurvesData;
        /// <summary>
        /// Built spawn curve defs keyed by each def's Id, filled on the first SpawnCurves read.
        /// </summary>
        Dictionary<string, SGSpawnCurveDef> spawnCurves;

        [SerializeField]
        private SGAudioDef[] audioDefs;

        /// <summary>
        /// The asset id is the game id plus a fixed suffix, so "abc" gives "abc-game-data".
        /// </summary>
        public static string GetScriptableObjectAssetId(string gameId)
        {
            return gameId + "-game-data";
        }

        #region properties

        public string View2DAssetId
        {
            get { return view2DAssetId; }
        }

        public string View3DAssetId
        {
            get { return view3DAssetId; }
        }

        public SGEnergyDef EnergyDef
        {
            get { return energyDef; }
        }

        public bool SaveProgress
        {
            get { return saveProgress; }
        }

        public float ScrollSpeedUnitsPerSecond
        {
            get { return scrollSpeedUnitsPerSecond; }
        }

        public bool EnsureTargetsOnScreen
        {
            get { return ensureTargetsOnScreen; }
        }

        public float UnitsToScrollOnNoTargets
        {
            get { return unitsToScrollOnNoTargets; }
        }

        public bool DisableToolsOnMove
        {
            get { return disableToolsOnMove; }
        }

        public bool DisableToolsOnUse
        {
            get { return disableToolsOnUse; }
        }

        public bool ShowUIMarkerOnCatch
        {
            get { return showUIMarkerOnCatch; }
        }

        public SGToolDef[] ToolDefs
        {
            get { return sgToolDefs; }
        }

        public SGAudioDef[] AudioDefs {
            get { return audioDefs; }
        }
        #endregion

        #region helpers

        /// <summary>
        /// Lazy iterator that runs again on each enumeration: every chunk's assets first, then the
        /// 2D view id if set, then the 3D view id if set and not reported as a scene in the build.
        /// Ids may repeat across chunks; SGData.GetGameAssets removes the repeats.
        /// </summary>
        public IEnumerable<string> AllAssets {
            get {
                var allAssets = Chunks.Values.SelectMany(x => x.AllAssets);
                foreach(string assetId in allAssets) {
                    yield return assetId;
                }
                
                if(!string.IsNullOrEmpty(view2DAssetId)) {
                    yield return view2DAssetId;
                }
                
                if(!string.IsNullOrEmpty(view3DAssetId) && !Core.SceneUtils.IsSceneInBuild(view3DAssetId)) {
                    yield return view3DAssetId;
                }
            }
        }

        /// <summary>
        /// Each read makes a new dictionary of new ChunkDef objects from the cached JSON, so edits
        /// to the result are not kept; text that does not parse to an object yields an empty
        /// dictionary.
        /// </summary>
        public IDictionary<string, ChunkDef> Chunks
        {
            get
            {
                if (chunkObj == null)
                    chunkObj = gs.data.JSON.Parse(chunkData.text) as Dictionary<string, object>;

                return chunkObj == null ? new Dictionary<string, ChunkDef>() 
                    : chunkObj.ToDictionary(kvp => kvp.Key, kvp => new ChunkDef(kvp.Value));
            }
        }

        public IDictionary<string, SGSpawnCurveDef> SpawnCurves
        {
            get
            {
                if (spawnCurves == null)
                {
                    List<object> list = gs.data.JSON.Parse(spawnCurvesData.text) as List<object>;

                    // ToDictionary throws if two curve defs share an Id.
                    spawnCurves = list.Select(x => new SGSpawnCurveDef(x)).ToDictionary(curveDef => curveDef.Id, curveDef => curveDef);

                }

                return spawnCurves == null ? new Dictionary<string, SGSpawnCurveDef>() : spawnCurves;
            }
        }

        /// <summary>
        /// Linear scan that returns the first def whose Id matches; null when there are no defs or
        /// no match.
        /// </summary>
        public AudioClip FindAudioClip(string audioId)
        {
            if(audioDefs == null)
            {
                return null;
            }

            for(int i = 0; i < audioDefs.Length; ++i)
            {
                if (audioDefs[i].Id == audioId)
                    return audioDefs[i].AudioClip;
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// UnitsPerEnergy is the scroll distance one energy item buys in ContinuousSGDriver;
    /// EnergyItemId names the inventory item that SGData counts and spends as energy.
    /// </summary>
    [System.Serializable]
    public class SGEnergyDef
    {
        [SerializeField]
        private string energyItemId;

        [SerializeField]
        private int purchasableEnergyQuantity;

        [SerializeField]
        private float unitsPerEnergy;

        public string EnergyItemId
        {
            get { return energyItemId; }
        }

        public int PurchasableEnergyQuantity
        {
            get { return purchasableEnergyQuantity; }
        }

        public float UnitsPerEnergy
        {
            get { return unitsPerEnergy; }
        }
    }
}
