/*
 * Binds a sector's child Grid components to the grid models in its SectorModel and answers lookups
 * across those grids. Init walks the direct children of the child named "Grids" and pairs each
 * Grid with the model of the same id. A child without a Grid is logged and skipped. A Grid without
 * a model is logged, deactivated and left out of the map. Dispose disposes each mapped grid and
 * drops the map and both references.
 */
using gs;
using gs.log;
using Kitty.DataModel;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class Sector : MonoBehaviour, IMarkerLookup
    {
        public static string PrefabSourceOutputPath = "Assets/Remote/Runtime/Sectors/";
        private static gs.log.Logger logger = LoggerFactory.GetLogger<Sector>();

        [SerializeField]
        private string id = string.Empty;

        private SectorModel sectorModel;
        private World parentWorld;

        /// <summary>
        /// Keyed by Grid.Id. A second grid with the same id makes Add throw, which stops Init.
        /// </summary>
        private Dictionary<string, Grid> gridMap = new Dictionary<string, Grid>();


        #region Public Methods

        public void Init(SectorModel sectorModel, World parentWorld)
        {
            this.sectorModel = sectorModel;
            this.parentWorld = parentWorld;

            // Init needs a child named "Grids" to exist, because the loop iterates what
            // transform.Find returns.
            foreach (Transform gridContainer in transform.Find("Grids"))
            {
                Grid grid = gridContainer.GetComponent<Grid>();

                if (grid == null)
                {
                    logger.Error("Grid component is missing from an object in the Grids container.");
                    continue;
                }

                GridModel gridModel = sectorModel.GetGridModel(grid.Id);
                if (gridModel == null)
                {
                    logger.Error("Grid is missing an associated GridModel.");
                    grid.gameObject.SetActive(false);
                    continue;
                }

                gridMap.Add(grid.Id, grid);

                grid.Init(gridModel, true, this);
            }
        }

        public void Dispose()
        {
            if (gridMap != null)
            {
                foreach (Grid g in gridMap.Values)
                {
                    g.Dispose();
                }

                gridMap = null;
            }

            sectorModel = null;
            parentWorld = null;
        }

        #endregion


        #region Getters

        /// <summary>
        /// Queries the grids in turn and returns the first non-null marker, or null if no grid has
        /// it. Select is lazy, so grids after the match are not queried.
        /// </summary>
        public IMarker GetMarker(string id)
        {
            return Grids.Select(grid => grid.GetMarker(id)).FirstOrDefault(marker => marker != null);
        }

        public Grid GetGrid(string gridId)
        {
            if (gridMap.TryGetValue(gridId, out Grid grid))
            {
                return grid;
            }

            return null;
        }

        public List<Grid> GridList
        {
            get { return gridMap.Values.ToList(); }
        }

        public IEnumerable<Grid> Grids
        {
            get { return gridMap.Values; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public SectorModel SectorModel
        {
            get { return sectorModel; }
        }

        public World ParentWorld
        {
            get { return parentWorld; }
        }

        #endregion
    }
}
