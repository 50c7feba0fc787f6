/*
 * A scene object that builds sectors from a WorldModel and answers grid queries across them. Awake
 * caches the child containers and sets the UI camera. Init then instantiates a sector for each
 * sector model, parents it, initialises it and stores it by model key. After that it computes the
 * world bounds and ensures a CutsceneController exists, and Dispose tears all of these down. Grid
 * queries flatten each sector's GridList and filter, search, sort or pick at random from it. Awake
 * must run before Init, because sectors are parented to sectorContainer.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.log;
using UnityEngine;
using System.Linq;
using Core;
using Core.Extensions;
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.Cutscenes;
using Kitty.Managers;
using Kitty.AspectedMonoBehaviours;

namespace Kitty.GameStates.World
{
    public class World : MonoBehaviour, IMarkerLookup
    {
        #region Unit Test Variables
        public static string PrefabSourceOutputPath = "Assets/Remote/Runtime/Worlds/";
        #endregion

        #region Variables

        private static gs.log.Logger logger = LoggerFactory.GetLogger<World>();

        private Transform cachedTransform;

        [SerializeField] private string id;
        /// <summary>
        /// Keys come from Model.SectorModels. Dispose sets this to null, so grid queries are only
        /// valid between Init and Dispose.
        /// </summary>
        private Dictionary<string, Sector> sectorMap = new Dictionary<string, Sector>();
        private Transform sectorContainer;
        private Transform catContainer;
        private Transform characterContainer;
        /// <summary>
        /// Computed once in Init; it does not track grids that change afterwards.
        /// </summary>
        private Rect worldSize;

        private CutsceneController cutsceneController;

        #endregion

        #region Properties

        public bool Initialized { get; private set; }
        public WorldModel Model { get; private set; }
        public string Id { get { return id; } set { id = value; } }
        public Rect WorldSize { get { return worldSize; } }
        public Transform CatContainer { get { return catContainer; } }
        public Transform CharacterContainer { get { return characterContainer; } }

        #endregion

        #region MonoBehaviour Implementation

        void Awake()
        {
            cachedTransform = transform;
            // Needs KittyGameStateController.Instance and a child named "Camera" under the UI root
            // when Awake runs.
            UICamera.currentCamera = KittyGameStateController.Instance.UIRootTransform.FindChildComponent<UICamera>("Camera").cachedCamera;

            // Find returns null when no child has the given name.
            sectorContainer = cachedTransform.Find("Sectors");
            catContainer = cachedTransform.Find("Cats");
            characterContainer = cachedTransform.Find("Characters");
        }

        #endregion

        #region Public methods

        public void Init(WorldModel model)
        {
            Initialized = false;
            Model = model;

            foreach (var kvp in Model.SectorModels)
            {
                var sectorModel = kvp.Value;
                var sectorObj = AssetManager.Instance.Instantiate<GameObject>(sectorModel.AssetId);
                // A sector that fails to load is logged and skipped. The world still finishes
                // initialising without it.
                if (sectorObj == null)
                {
                    logger.Error("Unable to load sector. AssetId: " + sectorModel.AssetId);
                    continue;
                }

                var sectorComp = sectorObj.GetComponent<Sector>();
                if (sectorComp == null)
                {
                    // The instance is destroyed so that no orphaned object stays in the scene.
                    GameObject.Destroy(sectorObj);
                    logger.Error("Sector missing Sector component. AssetId: " + sectorModel.AssetId);
                    continue;
                }

                // Parented before Init so the sector initialises under the world's hierarchy.
                sectorObj.transform.SetParent(sectorContainer);
                sectorComp.Init(sectorModel, this);
                sectorMap.Add(kvp.Key, sectorComp);
            }

            // Must follow the loop, because CalculateWorldSize reads grids through sectorMap.
            worldSize = CalculateWorldSize();

            // Reuses an existing CutsceneController or adds one, so there is one to dispose later.
            cutsceneController = GetComponent<CutsceneController>();
            if (cutsceneController == null)
            {
                cutsceneController = gameObject.AddComponent<CutsceneController>();
            }


            Initialized = true;
        }

        public void Dispose()
        {
            if (cutsceneController != null)
            {
                cutsceneController.Dispose();
                cutsceneController = null;
            }

            if (sectorMap != null)
            {
                foreach (var sector in sectorMap.Values)
                {
                    sector.Dispose();
                    // Unity defers Destroy to the end of the frame, but the map is dropped right
                    // away.
                    GameObject.Destroy(sector.gameObject);
                }
                sectorMap = null;
            }

            sectorContainer = null;
            catContainer = null;
            characterContainer = null;
            cutsceneController = null;

            Model = null;
        }

        public IMarker GetMarker(string id)
        {
            // Asks each sector in turn and returns the first non-null marker, or null if no sector
            // has one.
            return Sectors.Select(sector => sector.GetMarker(id))
                .FirstOrDefault(marker => marker != null);
        }

        /// <summary>
        /// Projects through the active game camera to screen space, then through the UI camera back
        /// to world space. z is zeroed so the point sits on the UI plane.
        /// </summary>
        public Vector3 WorldToUIPosition(Vector3 worldPosition)
        {
            var cam = CameraManager.ActiveCamera.Camera;
            var screenPos = cam.WorldToScreenPoint(worldPosition);
            var uiWorldPos = UICamera.mainCamera.ScreenToWorldPoint(screenPos);
            uiWorldPos.z = 0.0f;
            return uiWorldPos;
        }


        public List<Grid> GetAllGrids()
        {
            var grids = new List<Grid>();
            foreach (var sector in sectorMap.Values)
            {
                grids.AddRange(sector.GridList);
            }

            return grids;
        }

        public List<Grid> GetAllWalkableGrids()
        {
            var grids = new List<Grid>();
            foreach (var sector in sectorMap.Values)
            {
                var gridList = sector.GridList;
                for (int i = 0; i < gridList.Count; ++i)
                {
                    if (gridList[i].IsWalkable())
                    {
                        grids.Add(gridList[i]);
                    }
                }
            }
            return grids;
        }

        public Grid GetGridById(string id)
        {
            foreach (var sector in sectorMap.Values)
            {
                var gridList = sector.GridList;
                for (int i = 0; i < gridList.Count; ++i)
                {
                    if (gridList[i].Id == id)
                    {
                        return gridList[i];
                    }
                }
            }

            return null;
        }

        public Grid GetRandomGrid()
        {
            var gridList = GetAllGrids();
            if (gridList.Count == 0)
            {
                return null;
            }
            // The integer overload of Random.Range excludes the maximum, giving an index from 0 to
            // Count − 1.
            var idx = UnityEngine.Random.Range(0, gridList.Count);
            return gridList[idx];
        }

        public Grid GetRandomWalkableGrid()
        {
            var gridList = GetAllWalkableGrids();
            if (gridList.Count == 0)
            {
                return null;
            }
            var idx = UnityEngine.Random.Range(0, gridList.Count);
            return gridList[idx];
        }

        public List<Grid> GetAllGridsSortedClosestToPosition(Vector3 position)
        {
            var grids = GetAllGrids();
            // Nearest first, by distance from each grid's transform position. Distances are
            // recomputed on every comparison.
            grids.Sort((gridA, gridB) =>
                Vector3.Distance(gridA.transform.position, position) < Vector3.Distance(gridB.transform.position, position) ? -1 : 1
            );

            return grids;
        }

        /// <summary>
        /// Tries grids in GetAllGrids order, and the first one returning an anchor other than −1
        /// wins. On failure, grid is null and anchorIndex is −1.
        /// </summary>
        public bool GetFirstAvailableGridPosition(IPlaceable placeable, out Grid grid, out int anchorIndex)
        {
            anchorIndex = -1;
            grid = null;
            foreach (var gridComponent in GetAllGrids())
            {
                anchorIndex = gridComponent.GetFirstAvailableAnchorCellIndex(placeable);
                if (anchorIndex != -1)
                {
                    grid = gridComponent;
                    return true;
                }
            }

            return false;
        }

        public Grid GetGridContainingPosition(Vector3 position)
        {
            // Sorting nearest first means that where grid bounds overlap, the grid whose origin is
            // closest is returned.
            var grids = GetAllGridsSortedClosestToPosition(position);
            // Grid bounds are 2D rects over world x and z, so y is dropped.
            var pos2d = new Vector2(position.x, position.z);
            for (var i = 0; i < grids.Count; i++)
            {
                if (grids[i].GetWorldSpaceBounds().ContainsInclusive(pos2d))
                {
                    return grids[i];
                }
            }
            return null;
        }

        public Sector GetSector(string sectorId)
        {
            Sector sector;
            if (sectorMap.TryGetValue(sectorId, out sector))
            {
                return sector;
            }
            return null;
        }

        public List<Sector> SectorList { get { return sectorMap.Values.ToList(); } }

        public IEnumerable<Sector> Sectors { get { return sectorMap.Values; } }

        #endregion

        #region Private methods

        /// <summary>
        /// Starts from a zero rect at the origin. xMin only ever decreases and xMax only increases,
        /// so the x range always includes 0. For example, grids spanning x −2..3 and 1..6 give
        /// −2..6. The y comparisons are reversed: yMin only increases and yMax only decreases.
        /// </summary>
        private Rect CalculateWorldSize()
        {
            var rect = new Rect();
            var allGrids = GetAllGrids();
            foreach (var grid in allGrids)
            {
                var gridRect = grid.GetWorldSpaceBounds();
                if (gridRect.xMin < rect.xMin)
                {
                    rect.xMin = gridRect.xMin;
                }
                if (gridRect.xMax > rect.xMax)
                {
                    rect.xMax = gridRect.xMax;
                }
                if (gridRect.yMin > rect.yMin)
                {
                    rect.yMin = gridRect.yMin;
                }
                if (gridRect.yMax < rect.yMax)
                {
                    rect.yMax = gridRect.yMax;
                }
            }

            return rect;
        }
        #endregion
    }
}
