using Core;
using Kitty.Managers;
using Kitty.Utils;
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Util;

namespace Kitty.GameStates.World {
    /// <summary>
    /// Owns an A* grid graph laid over one Grid and keeps node walkability and penalties in line
    /// with cells, regions and placeables.
    /// </summary>
    public class GridGraphController {

        #region Member Variables

        private Grid grid;

        // The grid graph in the astar system
        private GridGraph gridGraph;

        // The index  of the grid graph in the astarData graphs.
        private int gridGraphIndex;

        // Flag indicating if the gridGraph was successfully initialized.
        private bool initialized = false;

        #endregion

        #region Constructor

        public GridGraphController() {
        }

        #endregion

        #region API

        public void Init(Grid grid) {

            this.grid = grid;

            // A null grid leaves the controller uninitialized, and every update call then returns
            // early.
            if (grid == null) {
                return;
            }

            gridGraph = new GridGraph();
            //Set up the grid. The base size of the grid is set to grid width/height * 2 + 1 to
            //accommodate for the larger nodes around the edges of the grid.
            gridGraph.nodeSize = 0.5f;
            gridGraph.erodeIterations = 0;
            gridGraph.width = (grid.Width * 2) + 1;
            gridGraph.depth = (grid.Height * 2) + 1;
            gridGraph.cutCorners = false;
            gridGraph.uniformEdgeCosts = false;
            gridGraph.collision.heightCheck = false;
            gridGraph.collision.collisionCheck = false;

            Vector3 graphCenter = grid.AABBBounds.center;
            graphCenter.y -= 0.1f;
            gridGraph.center = graphCenter;
            gridGraph.UpdateSizeFromWidthDepth();
            AstarPath.active.astarData.AddGraph(gridGraph);
            // The index is read back after adding and exposed through GridGraphIndex.
            gridGraphIndex = AstarPath.active.astarData.GetGraphIndex(gridGraph);
            //Once the scan is complete, mark all invalid cells as unwalkable
            AstarPath.OnLatePostScan += OnGraphScanComplete;
            initialized = true;
        }

        public void Dispose() {
            if (!initialized) {
                return;
            }
            AstarPath.OnLatePostScan -= OnGraphScanComplete;
            AstarPath.active.astarData.RemoveGraph(gridGraph);
        }

        void OnGraphScanComplete(AstarPath astarPath) {
            // Iterate through any placeables already known, and correctly flag them in the new graph
            Dictionary<string, Placeable> placeables = PlaceableManager.GetPlaceables();
            // Every placeable known at scan time is reflagged, not only recently changed ones.
            foreach (Placeable placeable in placeables.Values) {
                UpdateGridGraphWalkability(placeable.CellBounds, placeable.MeshBounds);
            }
        }

        public void UpdateGridGraphWalkability(Rect gridSpaceBounds, Bounds worldSpaceBounds) {
            if (!initialized) {
                return;
            }

            // The affected cells are gathered now, at call time. The node edits run later, when
            // the pathfinder processes queued work items.
            List<ICell> cellsToUpdate = GridUtils.GetCellsInGridSpaceBounds(grid, gridSpaceBounds);
            AstarPath.active.AddWorkItem(new AstarPath.AstarWorkItem(() => {
            },
            (bool force) => {
                UpdateWalkability(cellsToUpdate, gridSpaceBounds, worldSpaceBounds);
                // Returning true marks the work item done in a single step.
                return true;
            }));

        }

        bool UpdateWalkability(List<ICell> cellsToUpdate, Rect gridSpaceBounds, Bounds updateBounds) {
            List<Cell> walkableCells = ListPool<Cell>.Claim();
            List<Cell> unwalkableCells = ListPool<Cell>.Claim();
            List<GraphNode> nodesToRecalculateAfterUpdate = ListPool<GraphNode>.Claim();

            for (int i = 0; i < cellsToUpdate.Count; i++) {
                Cell cell = cellsToUpdate[i] as Cell;
                // A cell stays walkable only if it has the WALKABLE flag and lies in an unlocked
                // region. Every other cell is made unwalkable.
                if (grid.DoesCellHaveFlag(cell, Cell.CellFlags.WALKABLE) &&
                    RegionManager.IsCellInUnlockedRegion(cell)) {
                    List<GraphNode> updatedNodes = SetCellWalkability(cell, true);
                    if (updatedNodes != null) {
                        // If the cell is still walkable, we need to update connections on all used nodes.
                        nodesToRecalculateAfterUpdate.AddRange(updatedNodes);
                    }
                } else {
                    // Clear out the connections for all of the nodes in the cell
                    List<GraphNode> updatedNodes = SetCellWalkability(cell, false);
                    if (updatedNodes != null) {
                        // The cell is going to be unwalkable after the update, so its node connections are recalculated too.
                        nodesToRecalculateAfterUpdate.AddRange(updatedNodes);
                    }
                }
            }

            // Sort the nodes by index. This will make sure that any shared nodes are next to each other in the list.
            nodesToRecalculateAfterUpdate.Sort((GraphNode a, GraphNode b) => { return SortNodesOnIndex(a, b); });
            // This will remove any extraneous duplicate nodes.
            for (int i = nodesToRecalculateAfterUpdate.Count - 1; i > 0; i--) {
                if (nodesToRecalculateAfterUpdate[i] == nodesToRecalculateAfterUpdate[i - 1]) {
                    nodesToRecalculateAfterUpdate.RemoveAt(i);
                }
            }

            // Flag the border nodes as walkable, so there are no holes in the navigation mesh at the border.
            int fakeGridWidth = ((int)gridSpaceBounds.width * 2) + 1;
            int fakeGridHeight = ((int)gridSpaceBounds.height * 2) + 1;
            for (int i = 0; i < nodesToRecalculateAfterUpdate.Count; i++) {
                GridNode borderNode = nodesToRecalculateAfterUpdate[i] as GridNode;
                Vector2 coordsInGrid = new Vector2(
                    (borderNode.NodeInGridIndex % gridGraph.Width) - ((int)gridSpaceBounds.x * 2),
                    (borderNode.NodeInGridIndex / gridGraph.Width) - ((int)gridSpaceBounds.y * 2));
                if (coordsInGrid.y == 0 || coordsInGrid.y == fakeGridHeight - 1) {
                    // Top and bottom column
                    nodesToRecalculateAfterUpdate[i].Walkable = true;
                } else if (coordsInGrid.x == 0 || coordsInGrid.x == fakeGridWidth - 1) {
                    // Left and Right Rows
                    nodesToRecalculateAfterUpdate[i].Walkable = true;
                }
            }

            // Update all the node connections relevant to the unwalkable cells
            // If the node is walkable, we need to recalculate the connections,
            // If the node is not walkable, connections should be cleared.
            for (int i = 0; i < nodesToRecalculateAfterUpdate.Count; i++) {
                // Connections are recalculated after all walkability flags are final, so each node
                // sees its neighbours' new state.
                GridNode node = nodesToRecalculateAfterUpdate[i] as GridNode;
                int x = node.NodeInGridIndex % gridGraph.Width;
                int z = node.NodeInGridIndex / gridGraph.Width;
                gridGraph.CalculateConnections(x, z, node);
            }
            // Update the navigation mesh
            GraphUpdateObject guo = new GraphUpdateObject(updateBounds);
            guo.updatePhysics = false;
            // Flood fill is requested so area connectivity reflects the new walls.
            guo.requiresFloodFill = true;
            AstarPath.active.UpdateGraphs(guo);

            // Penalties are refreshed for the same cells after the walkability change.
            UpdateNodeWalkabilityPenalties(cellsToUpdate);

            // Pooled lists go back to the pool here and must not be touched after this point.
            ListPool<Cell>.Release(walkableCells);
            ListPool<Cell>.Release(unwalkableCells);
            ListPool<GraphNode>.Release(nodesToRecalculateAfterUpdate);

            return true;
        }

        /// <summary>
        /// Updates the penalty values for all cells in the grid to mark those with placeables as harder to walk.
        /// </summary>
        /// <param name="modifiedCells">The set of cells that were changed.</param>
        public void UpdateNodeWalkabilityPenalties(List<ICell> modifiedCells = null) {
            // Passing null refreshes every cell in the grid.
            bool allCellsUpdated = (modifiedCells == null);

            if (allCellsUpdated) {
                modifiedCells = grid.Cells;
            }

            uint penalty;
            for (int i = 0; i < modifiedCells.Count; i++) {
                Cell cell = modifiedCells[i] as Cell;

                if (cell.HasPlaceable()) {
                    // Cells holding a placeable cost 500 extra to cross. All other cells are reset
                    // to 0.
                    penalty = 500;
                } else {
                    penalty = 0;
                }

                SetWalkPenaltyForCell(cell, penalty);
            }
        }

        private void SetWalkPenaltyForCell(Cell cell, uint penalty) {
            if (cell == null) {
                return;
            }

            GraphUpdateObject guo = new GraphUpdateObject(cell.GridGraphBounds);

            // Each node's penalty is set directly and registered with WillUpdateNode before the
            // update object is queued.
            List<GraphNode> nodes = GetNodesForCell(cell);
            for (int i = 0; i < nodes.Count; i++) {
                guo.WillUpdateNode(nodes[i]);
                nodes[i].Penalty = penalty;
            }

            guo.updatePhysics = false;
            guo.requiresFloodFill = false;
            guo.resetPenaltyOnPhysics = false;
            guo.addPenalty = (int)penalty;
            AstarPath.active.UpdateGraphs(guo);
        }

        private List<GraphNode> GetNodesForCell(Cell cell) {
            return gridGraph.GetNodesInArea(cell.GridGraphBounds);
        }

        private int SortNodesOnIndex(GraphNode a, GraphNode b) {
            // Ascending by node index within the grid graph.
            if ((a as GridNode).NodeInGridIndex < (b as GridNode).NodeInGridIndex) {
                return -1;
            } else if ((a as GridNode).NodeInGridIndex > (b as GridNode).NodeInGridIndex) {
                return 1;
            } else {
                return 0;
            }
        }

        private List<GraphNode> SetCellWalkability(Cell cell, bool walkable) {
            if (cell == null) {
                return null;
            }

            List<GraphNode> nodes = GetNodesForCell(cell);
            if (nodes == null) {
                return null;
            }

            // Iterates backwards so RemoveAt does not skip entries. Only nodes whose walkability
            // actually changed are returned.
            for (int i = nodes.Count - 1; i >= 0; i--) {
                if (nodes[i] == null) {
                    continue; // Shouldn't really happen, but still do a check
                }

                if (nodes[i].Walkable != walkable) {
                    nodes[i].Walkable = walkable;
                } else {
                    // Remove the item because it doesn't need to be recalculated.
                    nodes.RemoveAt(i);
                }

            }
            return nodes;
        }

        /// <summary>
        /// Find the closes node to a given world position
        /// </summary>
        /// <param name="worldPos"></param>
        /// <param name="nodePos"></param>
        /// <returns></returns>
        public bool GetNearestNodePositionFromWorldPosition(Vector3 worldPos, out Vector3 nodePos) {
            nodePos = Vector3.zero;
            // NNConstraint.Default searches all graphs, not just this controller's grid graph.
            // Returns false with a zero position when no node is found.
            NNInfo nodePas = AstarPath.active.GetNearest(worldPos, NNConstraint.Default);

            if (nodePas.node == null) {
                return false;
            }

            nodePos = nodePas.clampedPosition;
            return true;
        }

        #endregion

        #region Properties

        public bool Initialized { get { return initialized; } }

        public int GridGraphIndex { get { return gridGraphIndex; } }

        #endregion

    }//end class

}//end namespace
