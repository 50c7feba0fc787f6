/*
 * Base for tile buildings whose look depends on the buildings around them on the same grid. Init
 * subscribes to two global events and Dispose removes both subscriptions. HandleEvent redraws the
 * view when the world is initialized, or when an UPDATE_REPEATABLE_PLACEABLES event carries this
 * building's type. UpdateView does nothing here and is meant to be overridden; subclasses can use
 * GetNeighborBuildings to read the eight surrounding buildings of a chosen type. Placed records
 * construction analytics and then runs quest checks.
 */
using Core;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Managers;
using Kitty.Tracking;
using Kitty.Utils;
using System;
using System.Linq;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    /// <summary>
    /// Base class for all repeatable buildings, like farm marker, drink machine, etc..
    /// </summary>
    public class BaseRepeatableBuilding : BaseBuilding, IEventHandler
    {
        /// <summary>
        /// Each value indexes both NeighborOffsets and the array returned by GetNeighborBuildings,
        /// going clockwise from North.
        /// </summary>
        protected static class NeighborIndex
        {
            public static int North = 0;
            public static int NorthEast = 1;
            public static int East = 2;
            public static int SouthEast = 3;
            public static int South = 4;
            public static int SouthWest = 5;
            public static int West = 6;
            public static int NorthWest = 7;
        }

        static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BaseRepeatableBuilding>();
        /// <summary>
        /// These are (x, y) grid steps in the same order as NeighborIndex. North is y -1 and East
        /// is x +1, so SouthWest at index 5 is (-1, 1).
        /// </summary>
        private static Vector2[] NeighborOffsets = new Vector2[]
        {
            new Vector2(0f, -1f), new Vector2(1f, -1f), new Vector2(1f, 0f), 
            new Vector2(1f, 1f), new Vector2(0f, 1f), new Vector2(-1f, 1f), 
            new Vector2(-1f, 0f), new Vector2(-1f, -1f)
        };
        
        /// <summary>
        /// This sets both the length of the neighbor array and the number of directions the loop
        /// checks.
        /// </summary>
        private const int MAX_NEIGHBORS = 8;

        public BaseRepeatableBuilding() : base()
        {
        }

        /// <summary>
        /// Listen for a signal to update my neighbor view when all my repeatables get created.
        /// </summary>
        public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
        {
            base.Init(model, buildingType, isNewBuilding);

            // Both subscriptions are matched by the Unsubscribe calls in Dispose.
            GlobalEventDispatcher.Subscribe("WORLD_INITIALIZED", this);
            GlobalEventDispatcher.Subscribe("UPDATE_REPEATABLE_PLACEABLES", this);
        }

        public override void Dispose()
        {
            base.Dispose();

            GlobalEventDispatcher.Unsubscribe("WORLD_INITIALIZED", this);
            GlobalEventDispatcher.Unsubscribe("UPDATE_REPEATABLE_PLACEABLES", this);
        }

        /// <summary>
        /// Update the state of my building sprite. Use this when I have changed surrounding repeatables to update my state.
        /// </summary>
        public virtual void UpdateView(bool updateNeighbors = false)
        {
        }

        /// <summary>
        /// Handle initial view creation and manual "update_repeatable_placeables" requests.
        /// </summary>
        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case "WORLD_INITIALIZED":
                    UpdateView();
                    break;

                case "UPDATE_REPEATABLE_PLACEABLES":
                    // A null payload, a payload that is not a string, or a string for another
                    // building type is ignored, so only buildings of the named type redraw.
                    if (eventData != null && eventData is string && (eventData as string) == this.BuildingType)
                    {
                        UpdateView();
                    }
                    break;
            }
        }

        /// <summary>
        /// Track "constructed" action for analytics purpose
        /// </summary>
        public override void Placed()
        {
            BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);

            // Track in global tracking
            ActionTracker.Track(ActionTracker.ConstructPath("buildings", "constructed"));
            // Construction is counted under three paths: overall, per building group, and per
            // building definition id.
            ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "constructed"));
            ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.Id, "constructed"));

            // Run all quest checks related to construction
            KittyQuestManager.RunChecks();
        }

        protected T[] GetNeighborBuildings<T>(T building) where T : BaseBuilding
        {
            // Slots with no matching neighbor stay null. The array always has eight entries, even
            // on the early return.
            T[] neighbors = new T[MAX_NEIGHBORS];

            int anchorCellIdx = building.Placeable.AnchorCellIndex;
            Grid grid = building.Placeable.ParentGrid;
            if (anchorCellIdx == -1 || grid == null)
            {
                // An anchor index of -1, or no grid, means the placeable is not placed on a grid,
                // so every slot stays empty.
                logger.Warn("The placeable with id '{0}' is not parented to a grid!", building.Placeable.Id);
                return neighbors;
            }

            // lets go from our position, in all 8 directions
            Vector2 pos = MathUtils.CoordsFromIndex(anchorCellIdx, grid.Width);
            for (int i = 0; i < MAX_NEIGHBORS; ++i)
            {
                // An x outside 0..Width-1 is skipped before the index is computed. For example,
                // with Width 10 and x 9, the East step gives x 10, which is skipped. A y outside
                // the grid is left to the index range check on the next line.
                if (pos.x + NeighborOffsets[i].x < 0 || pos.x + NeighborOffsets[i].x >= grid.Width) continue;
                int neighborIdx = MathUtils.IndexFromCoords((int)(pos.x + NeighborOffsets[i].x), (int)(pos.y + NeighborOffsets[i].y), grid.Width);
                if (neighborIdx < 0 || neighborIdx >= grid.Cells.Count) continue;

                var cell = grid.GetCellAtIndex(neighborIdx);
                Placeable placeable;
                // Empty cells, or cells whose PlaceableId is not in the grid's PlaceableMap, leave
                // the slot null.
                if (cell != null && grid.PlaceableMap.TryGetValue(cell.PlaceableId, out placeable))
                {
                    // A building of any other type leaves the slot null, so callers only ever see
                    // neighbors of type T.
                    if (placeable.Building is T)
                    {
                        neighbors[i] = placeable.Building as T;
                    }
                }
            }

            return neighbors;
        }
    }
}
