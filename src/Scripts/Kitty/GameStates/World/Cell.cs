/*
 * A grid cell whose type id, prefab id and flags are read from its CellModel, while its index and
 * placeable id are stored locally. Its position is derived from its index: the parent Grid maps
 * the index to an unoriented index, which is split into column and row, centred on the grid's
 * middle, shifted by fixed offsets and added to the grid's transform position. The bounds and
 * gizmos all treat that position as the centre of a 1×1 square in XZ. Init and ParentGrid must be
 * set before the model-backed or position properties are read.
 */
using System;
using UnityEngine;
using Core;
using Core.Extensions;
using Kitty.DataModel;
using Kitty.AspectedMonoBehaviours;
using Kitty.Managers;

namespace Kitty.GameStates.World
{
    // Cell represents a single walkable unit of a Grid
    public class Cell : ICell
    {
        /// <summary>
        /// Bits start at 1 &lt;&lt; 1, so bit 0 is unused. Values combine with bitwise OR.
        /// </summary>
        [Flags] public enum CellFlags
        {
            WALKABLE = (1 << 1),
            PORTAL = (1 << 2),
            BRIDGE = (1 << 3),
            PLACEABLE = (1 << 4)
        }

        /// <summary>
        /// Places the cell 0.01 below the grid plane.
        /// </summary>
        private static Vector3 CellTypePrefabOffset = new Vector3(0, -0.01f, 0);

        private const string DEFAULT_FLAGS_KEY = "cell-default-flags";
        private const string DEFAULT_PLACEABLE_FLAGS_KEY = "placeable-cell-default-flags";

        [SerializeField, HideInInspector] private int index;

        private CellModel cellModel;

        private Grid parentGrid;
        private CellTypePrefab cellTypePrefab;

        /// <summary>
        /// Null and empty both mean no placeable, as HasPlaceable checks with IsNullOrEmpty.
        /// </summary>
        private string placeableId = string.Empty;

        // Centers the cell in its grid; x = 0.5 and z = -0.5 are offsets due to the other 50% 
        // of the square being in a different cell / unit
        private static Vector3 GridCellOffset = new Vector3(0.5f, 0, -0.5f);

        public static CellFlags DefaultFlags
        {
            // The global int is cast directly, so bits outside the defined flags are kept.
            get { return (CellFlags)GlobalsManager.Get<int>(DEFAULT_FLAGS_KEY); }
        }

        public static CellFlags DefaultPlaceableFlags
        {
            get { return (CellFlags)GlobalsManager.Get<int>(DEFAULT_PLACEABLE_FLAGS_KEY); }
        }

        public void Init(CellModel cellModel)
        {
            this.cellModel = cellModel;
        }

        public void Dispose()
        {
            DestroyCellTypePrefab();
        }

        private void DestroyCellTypePrefab()
        {
            if (cellTypePrefab != null)
            {
                // The prefab is disposed before its GameObject is destroyed. The field is nulled
                // so that a second Dispose does nothing.
                cellTypePrefab.Dispose();
                GameObject.Destroy(cellTypePrefab.gameObject);
                cellTypePrefab = null;
            }
        }

        public bool HasPlaceable() { return !string.IsNullOrEmpty(placeableId); }

        /// <summary>
        /// Rect x runs from pos.x − 0.5 with width 1. Its y starts at pos.z + 0.5 with height −1,
        /// so it spans z downward to pos.z − 0.5.
        /// </summary>
        public Rect GetWorldBounds()
        {
            var pos = Position;
            var left = pos.x - 0.5f;
            var bottom = pos.z + 0.5f;
            return new Rect(left, bottom, 1, -1);
        }

        public Bounds AABBBounds { get { return new Bounds(Position, Vector3.one); } }

        /// <summary>
        /// Wider than the cell in x and z (1.5 instead of 1), so it reaches into neighbouring
        /// cells.
        /// </summary>
        public Bounds GridGraphBounds { get { return new Bounds(Position, new Vector3(1.5f, 1, 1.5f)); } }

        #region ICell interface implementation

        public int Index
        {
            get { return index; }
            set { index = value; }
        }


        public string CellTypeId
        {
            get { return CellModel.CellTypeId; }
            // Model-backed data is read-only here and must be changed through CellModel.
            set { throw new NotSupportedException(); }
        }

        public string CellTypePrefabId
        {
            get { return CellModel.CellTypePrefabId; }
            set { throw new NotSupportedException(); }
        }

        public CellFlags Flags
        {
            get { return CellModel.Flags; }
            set { throw new NotSupportedException(); }
        }

        public IGrid ParentGrid
        {
            get { return parentGrid; }
            // Assigning a non-Grid IGrid throws InvalidCastException.
            set { parentGrid = (Grid)value; }
        }

        public CellModel CellModel { get { return cellModel; } }

        public string PlaceableId
        {
            get { return placeableId; }
            set { placeableId = value; }
        }

        public Vector3 LocalPosition
        {
            get
            {
                // Get index in coordinates that try to align the grid with the upper left corner of the mesh
                int unorientedIndex = (parentGrid as Grid).GetUnorientedCellIndex(index);
                // Both x and z come from integer arithmetic before conversion to float, so z is
                // the whole row number.
                float x = unorientedIndex % ParentGrid.Width;
                float z = unorientedIndex / ParentGrid.Width;

                // Next, offset the coordinates base on the dimensions of the grid; aligning the grid within the mesh
                Vector3 offset = new Vector3(
                    x - (ParentGrid.Width / 2.0f),
                    0,
                    -(z - (ParentGrid.Height / 2.0f))
                );

                // Example with Width 4, Height 3 and unoriented index 6: x = 2 and z = 1, so the
                // offset is (0, 0, 0.5). Adding (0, −0.01, 0) and (0.5, 0, −0.5) gives (0.5,
                // −0.01, 0).
                var lp = offset + CellTypePrefabOffset + GridCellOffset;
                return lp;
            }
        }

        /// <summary>
        /// Only the grid transform's position is added; its rotation and scale are not applied.
        /// </summary>
        public Vector3 Position { get { return LocalPosition + (parentGrid as MonoBehaviour).transform.position; } }

        #endregion
		
	    #region Editor
	    
		public void OnDrawGizmos()
		{
			DrawGizmos(Color.green);
		}

		public void OnDrawGizmosSelected()
		{
			DrawGizmos(Color.blue);
		}

		private void DrawGizmos(Color color)
		{
			// The outline is always green, so the color argument tints only the translucent fill.
			Gizmos.color = Color.green;

			Vector3 pos = Position;
			// The outline is drawn at y = 0 whatever the cell's height.
			Gizmos.DrawLine(new Vector3(pos.x - 0.5f, 0, pos.z + 0.5f), new Vector3(pos.x + 0.5f, 0, pos.z + 0.5f));
			Gizmos.DrawLine(new Vector3(pos.x - 0.5f, 0, pos.z - 0.5f), new Vector3(pos.x + 0.5f, 0, pos.z - 0.5f));
			Gizmos.DrawLine(new Vector3(pos.x - 0.5f, 0, pos.z + 0.5f), new Vector3(pos.x - 0.5f, 0, pos.z - 0.5f));
			Gizmos.DrawLine(new Vector3(pos.x + 0.5f, 0, pos.z + 0.5f), new Vector3(pos.x + 0.5f, 0, pos.z - 0.5f));

			var gizmosFillColor = color;
			gizmosFillColor.a = 0.25f;
			Gizmos.color = gizmosFillColor;
			Gizmos.DrawCube(pos, new Vector3(1, 0, 1));
		}
		#endregion
    }
}
