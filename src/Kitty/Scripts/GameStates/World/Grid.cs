using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding;
using gs.log;
using Kitty.DataModel;
using Kitty.GameStates.World.Terrain;
using Kitty.Managers;
using Kitty.Utils;
using Core;
using Core.AssetManager;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Grid contains a 2 dimensional representation of a Sector or Placeable.
	/// </summary>
	public class Grid : MonoBehaviour, IGrid, IMarkerLookup
	{
		/// <summary>
		/// Returns a list of placeables that live on this Grid.
		/// </summary>
		public List<Placeable> PlaceableList
		{
			// Builds a new list on every call.
			get { return placeableMap.Values.ToList(); }
		}

		/// <summary>
		/// Returns the pathfinding grid graph used for actor movement.
		/// </summary>
		public GridGraphController GridGraphController
		{
			get { return gridGraphController; }
		}

		/// <summary>
		/// Returns the Rect that represents the width and height of this Grid.
		/// </summary>
		public Rect RectBounds
		{
			get { return new Rect(0.0f, 0.0f, Width, Height); }
		}

		/// <summary>
		/// Returns the AABB bounds of this grid.
		/// </summary>
		public Bounds AABBBounds
		{
			get { return bounds; }
		}

		/// <summary>
		/// Caches and retrieves the transform of this grid.
		/// </summary>
		public Transform CachedTransform
		{
			get { return cachedTransform; }
		}

		/// <summary>
		/// Returns a casted version of the parent object, if the parent object is a Placeable.
		/// </summary>
		public Placeable ParentPlaceable
		{
			get { return parentObject as Placeable; }
		}

		/// <summary>
		/// Returns a casted version of the parent object, if the parent object is a Sector.
		/// </summary>
		public Sector ParentSector
		{
			get { return parentObject as Sector; }
		}

		/// <summary>
		/// Returns the TerriainGrid component attached to this object.
		/// </summary>
		public TerrainGrid TerrainGrid
		{
			get { return terrain; }
			set { terrain = value; }
		}

		/// <summary>
		/// Returns a marker for the id. Does not check children.
		/// </summary>
		public Dictionary<string, IMarker> Markers { get; private set; }

		/// <summary>
		/// Initializes the grid given a grid model.
		/// </summary>
		/// <param name="gridModel">The grid model data we want to use, shared between this grid and all other grids.</param>
		/// <param name="createPathfindingGrid">If true, the function will generate a pathfinding grid, given the bounds of this grid, used for grid-synced agent pathfinding.</param>
		/// <param name="parentObject">The placeable or sector that owns this grid. Useful for mapping</param>
		public void Init(GridModel gridModel, bool createPathfindingGrid, UnityEngine.Object parentObject = null)
		{
			// gridModel and parentObject must be set first, because Width and Height, used by the
			// bounds and the orientation list, read both.
			this.gridModel = gridModel;
			this.parentObject = parentObject;

			cachedTransform = transform;

			// A missing Markers child only yields an empty marker map. UpdatePlaceableMap and
			// placeable parenting need the Placeables child.
			placeableContainer = cachedTransform.Find("Placeables");
			markersContainer = cachedTransform.Find("Markers");
			CacheMarkers();

			// Centred on the transform with a fixed height of 100 units on y, using the oriented
			// Width and Height.
			bounds = new Bounds(cachedTransform.position, new Vector3(Width, 100f, Height));

			if (gridModel != null)
			{
				// Cells stay in the model's unrotated order. Orientation is applied later through
				// the index list, not by reordering cells.
				cells = new List<ICell>(gridModel.CellModels.Count);

				for (int i = 0; i < gridModel.CellModels.Count; i++)
				{
					Cell cell = new Cell();
					cell.Index = i;
					cell.Init(gridModel.GetCellModel(i));
					cell.ParentGrid = this;

					cells.Add(cell);
				}
			}

			if (ParentPlaceable != null)
			{
				// Every orientation except WEST rotates clockwise. The cells must exist before
				// this, and the orientation list is in place before the pathfinding grid is
				// initialized.
				Rotate(ParentPlaceable.Orientation != PlaceableUtils.Orientation.WEST);
			}

			if (createPathfindingGrid != false)
			{
				gridGraphController = new GridGraphController();
				gridGraphController.Init(this);
			}

			InitTerrain();
		}

		/// <summary>
		/// Instantiates a list of placeables if the cell model indices are found in the list of cells supplied.
		/// <param name="cells">The list of cells we know loaded. Useful for staggering the loading of thousands of placables.</param>
		/// </summary>
		public void InstantiatePlaceables(List<int> cells, Func<PlaceableModel, bool> filter, Action<Placeable> onInstantiated = null)
		{
			// get all placeable models and loop through only the ones we are allowed to instantiate
			List<PlaceableModel> placeableModels = gridModel.GetPlaceableModels(false);
			// BinarySearch requires the cells list to be sorted ascending, or models whose anchor
			// cell is present can be skipped. The map check only sees placeables mapped before
			// this call, because the map is rebuilt once at the end.
			foreach (PlaceableModel placeableModel in placeableModels)
			{
				// if we already instantiated this model, skip
				if (placeableMap.ContainsKey(placeableModel.Id) || cells.BinarySearch(placeableModel.AnchorCellIndex) < 0 || !filter(placeableModel))
				{
					continue;
				}

				SyncAssetLoadResult assetLoadResult = AssetManager.Instance.LoadAssetSync(placeableModel.AssetId);
				if (!assetLoadResult.Success)
				{
					logger.Error(string.Format("Unable to load placeable. AssetId: '{0}', Building Id: '{1}'", placeableModel.AssetId, placeableModel.BuildingId));
					continue;
				}

				// The proxy is kept as soon as the load succeeds, so Dispose unloads it even when
				// instantiation or the component check below fails.
				assetLoadProxies.Add(assetLoadResult.AssetLoadProxy);

				GameObject gameObject = AssetManager.Instance.Instantiate<GameObject>(placeableModel.AssetId);
				if (gameObject == null)
				{
					logger.Error(string.Format("Unable to instantiate placeable. AssetId: '{0}', Building Id: '{1}'", placeableModel.AssetId, placeableModel.BuildingId));
					continue;
				}

				Placeable placeable = gameObject.GetComponent<Placeable>();

				if (placeable == null)
				{
					Destroy(gameObject);
					logger.Error("Placeable missing Placeable component. AssetId: " + placeableModel.AssetId);
					continue;
				}
						
				placeable.transform.SetParent(placeableContainer);
				placeable.Init(placeableModel, this);
				
				// Unity's null comparison also holds for an object destroyed during Init. Such
				// placeables, and ones left without a Grid, claim no cells and are not passed to
				// the callback.
				if (placeable == null || placeable.Grid == null)
				{
					continue;
				}
				UpdatePlaceableCells(placeable, true);
				if (onInstantiated != null)
					onInstantiated(placeable);
			}

			// The map is rebuilt from the container's children, so the new placeables only appear
			// in PlaceableMap from here on.
			UpdatePlaceableMap();
		}

		/// <summary>
		/// Called when the grid is no longer needed. Disposes sub-components and sweeps memory.
		/// </summary>
		public void Dispose()
		{
			if (placeableMap != null)
			{
				foreach (Placeable placeable in placeableMap.Values)
				{
					// Each placeable is deregistered from PlaceableManager before it is disposed
					// and destroyed.
					PlaceableManager.RemovePlaceable(placeable.Id);
					placeable.Dispose();
					Destroy(placeable.gameObject);
				}

				// From here the placeable map is null, so Dispose must be the last call on this
				// grid. UpdatePlaceableMap and the map-based queries need the map.
				placeableMap = null;
			}

			if (gridGraphController != null)
			{
				gridGraphController.Dispose();
				gridGraphController = null;
			}

			if (cells != null)
			{
				for (int i = 0; i < cells.Count; i++)
				{
					(cells[i] as Cell).Dispose();
				}

				cells = null;
			}

			gridModel = null;
			placeableContainer = null;
			markersContainer = null;
			gridGraphController = null;
			parentObject = null;

			if (indexOrientationList != null)
			{
				indexOrientationList = null;
			}

			// Asset loads are released only after every instance created from them has been
			// destroyed.
			foreach (var assetLoadProxy in assetLoadProxies)
			{
				AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
			}
			
			assetLoadProxies.Clear();
		}

		/// <summary>
		/// Used to create a list of indexes used to map to the correct cell, given this grid's current orientation.
		/// </summary>
		public void CreateIndexOrientationList()
		{
			// Only placeable grids get an orientation list. For sector grids it stays null, and
			// oriented lookups return the index unchanged.
			if (ParentPlaceable == null)
			{
				return;
			}

			// Width*Height equals the model's width x height in any orientation, so one length
			// serves every rotation step.
			int length = Width * Height;
			indexOrientationList = new int[length];

			for (int i = 0; i < length; i++)
			{
				indexOrientationList[i] = i;
			}
		}

		/// <summary>
		/// Used to convert a one-dimensional index list to a two-dimensional index grid.
		/// </summary>
		private int[,] Get2DIndexMapFromList(int width, int height)
		{
			int[,] indexMap = new int[width, height];
			for (int i = 0, iSize = indexOrientationList.Length; i < iSize; ++i)
			{
				// Row-major with the given width: width 3 and i = 4 give (1, 1).
				int x = i % width;
				int y = i / width;
				indexMap[x, y] = indexOrientationList[i];
			}

			return indexMap;
		}

		/// <summary>
		/// Adds the inputted placeable to the grid, registering any important information.
		/// </summary>
		/// <param name="placeable">The placeable we would like to register and add to this grid.</param>
		public void AddPlaceable(Placeable placeable)
		{
			if (placeable == null)
			{
				return;
			}

			gridModel.RegisterPlaceable(placeable.PlaceableModel);
			UpdatePlaceableCells(placeable, true);
			// Reparenting must come before UpdatePlaceableMap, which rebuilds the map from the
			// container's children.
			placeable.CachedTransform.SetParent(placeableContainer);
			UpdatePlaceableMap();
		}

		/// <summary>
		/// Removes the inputted placeable from the grid, making sure to cleanup all dependent information.
		/// </summary>
		/// <param name="placeable">The placeable we would like to remove from this grid.</param>
		public void RemovePlaceable(Placeable placeable)
		{
			if (placeable == null)
			{
				return;
			}

			gridModel.UnregisterPlaceable(placeable.Id, true);
			// Clears cells using the placeable's previous anchor and size, not its current ones.
			UpdatePlaceableCells(placeable, false);
			// Detaching before the rebuild is what drops the placeable from the map.
			placeable.CachedTransform.SetParent(null);
			UpdatePlaceableMap();
		}

		/// <summary>
		/// Updates the placeable ids that live on the cells underneath the inputted placeable.
		/// </summary>
		/// <param name="placeable">The placeable whose data we want to use when updating the cells.</param>
		/// <param name="addPlaceable">If true, the cell will become mapped to the placeable, otherwise, it will remove the placeable id from the cell.</param>
		public void UpdatePlaceableCells(Placeable placeable, bool addPlaceable)
		{
			if (placeable == null)
			{
				return;
			}

			// Removal clears the previous footprint and addition fills the current one, so a move
			// is a remove followed by an add. An anchor of -1 means unplaced and is skipped.
			// Indices are not range-checked, so the footprint must lie inside the grid. Example
			// with Width 10: anchor 23 is column 3, row 2, and a 2x2 footprint covers 23, 24, 33
			// and 34.
			if (addPlaceable == false && placeable.PrevAnchorCellIndex != -1)
			{
				int startX = placeable.PrevAnchorCellIndex % Width;
				int startY = placeable.PrevAnchorCellIndex / Width;

				for (int y = startY; y < startY + placeable.PrevCellHeight; ++y)
				{
					for (int x = startX; x < startX + placeable.PrevCellWidth; ++x)
					{
						int cellIndex = x + (y*Width);
						Cell cell = cells[cellIndex] as Cell;
						// Cleared unconditionally, even if another placeable has since claimed the
						// cell.
						cell.PlaceableId = string.Empty;
					}
				}
			}

			if (addPlaceable && placeable.AnchorCellIndex != -1)
			{
				int startX = placeable.AnchorCellIndex % Width;
				int startY = placeable.AnchorCellIndex / Width;

				for (int y = startY; y < startY + placeable.CellHeight; ++y)
				{
					for (int x = startX; x < startX + placeable.CellWidth; ++x)
					{
						int cellIndex = x + (y*Width);
						Cell cell = cells[cellIndex] as Cell;
						cell.PlaceableId = placeable.Id;
					}
				}
			}
		}

		/// <summary>
		/// Gets the cell at the given one-dimensional index.
		/// </summary>
		/// <param name="index">The index we want the cell data from.</param>
		/// <returns>Returns the Cell object that lives at the oriented index.</returns>
		public Cell GetCellAtIndex(int index)
		{
			// Maps through the orientation list. The footprint loops elsewhere index cells
			// directly in model order.
			int oriented_index = GetOrientedCellIndex(index);

			return cells[oriented_index] as Cell;
		}

		/// <summary>
		/// Gets a random available anchor cell index for the given placeable.
		/// </summary>
		/// <param name="placeable">Placeable to check against.</param>
		/// <returns>Returns a random cell index.</returns>
		public int GetRandomAvailableAnchorCellIndex(IPlaceable placeable)
		{
			if (placeable == null)
			{
				return -1;
			}

			// Define a custom predicate for determining if a cell index is available for a given placeable.
			Func<Rect, bool> predicate = bounds =>
			{
				return
					CanPlaceableBePlacedInRegion(bounds) &&
					!IsGridSpaceBoundsOccupied(bounds, placeable) &&
					IsPlaceableTypeCompatible((int) bounds.x, (int) bounds.y, placeable);
			};

			// Create list of all indices in the supplied grid.
			List<int> indexList = new List<int>();
			Rect localBounds = placeable.CellBounds;
			// Only anchors whose whole footprint fits are candidates. Width 10, Height 8 and a 2x3
			// footprint give 9 x 6 = 54. A footprint larger than the grid leaves the list empty,
			// and -1 is returned.
			for (int j = 0; j <= Height - localBounds.height; ++j)
			{
				for (int i = 0; i <= Width - localBounds.width; ++i)
				{
					indexList.Add((j*Width) + i);
				}
			}

			// Go through the list at random.
			while (indexList.Count > 0)
			{
				// Grab a random index (Note: UnityEngine.Random.Range max is exclusive for Ints.)
				int listIndex = UnityEngine.Random.Range(0, indexList.Count);
				// Each rejected candidate is removed below, so anchors are drawn without
				// replacement and the loop makes at most one predicate call per candidate.
				int cellIndex = indexList[listIndex];

				// Convert index into x/y coords.
				localBounds.x = (cellIndex%Width);
				localBounds.y = (cellIndex/Width);

				// If it matches our usability check, return it.
				if (predicate(localBounds))
				{
					return cellIndex;
				}

				// Otherwise, remove the index and repeat.
				indexList.RemoveAt(listIndex);
			}

			return -1;
		}

		/// <summary>
		/// Loops through the grid's available cells and returns the first cell that the inputted placeable can be placed on.
		/// </summary>
		/// <param name="placeable">The placeable we want to check availability for</param>
		/// <returns>Returns the first cell the placeable can fit inside.</returns>
		public int GetFirstAvailableAnchorCellIndex(IPlaceable placeable)
		{
			if (placeable == null)
			{
				return -1;
			}

			Rect bounds = placeable.CellBounds;
			int index = -1;
			bool foundCell = false;

			// Row-major scan, so the returned anchor is the lowest valid index, or -1 if nothing
			// fits.
			for (int j = 0; j <= Height - bounds.height; ++j)
			{
				bounds.y = j;

				for (int i = 0; i <= Width - bounds.width; ++i)
				{
					bounds.x = i;

					if (CanPlaceableBePlacedInRegion(bounds) == false)
					{
						continue;
					}

					if (IsGridSpaceBoundsOccupied(bounds, placeable))
					{
						continue;
					}

					if (!IsPlaceableTypeCompatible(i, j, placeable))
					{
						continue;
					}

					index = (j * Width) + i;
					foundCell = true;
					break;
				}

				if (foundCell)
				{
					break;
				}
			}

			return index;
		}

		public int GetClosestAvailableAnchorCellIndex(IPlaceable placeable, int startingIndex, PlaceableValidityFlags validityFlags = PlaceableValidityFlags.Default)
		{
			if (placeable == null)
			{
				return -1;
			}

			Func<Rect, bool> predicate = bounds =>
			{
				// IgnoreRegion, IgnoreBoundsOccupied and IgnoreTypeCompatibility each skip a check
				// when set. ValidatePlaceableCellFlag works the other way and adds the PLACEABLE
				// flag check only when set.
				return (((validityFlags & PlaceableValidityFlags.IgnoreRegion) != 0 || CanPlaceableBePlacedInRegion(bounds)) &&
						((validityFlags & PlaceableValidityFlags.IgnoreBoundsOccupied) != 0 || !IsGridSpaceBoundsOccupied(bounds, placeable)) &&
						((validityFlags & PlaceableValidityFlags.IgnoreTypeCompatibility) != 0 || IsPlaceableTypeCompatible((int)bounds.x, (int)bounds.y, placeable)) &&
						(((validityFlags & PlaceableValidityFlags.ValidatePlaceableCellFlag) == 0) || (AreCellFlagsCompatible((int)bounds.x, (int)bounds.y, placeable, Cell.CellFlags.PLACEABLE))));
			};

			Rect rectBounds = placeable.CellBounds;

			// Anchors are tried in the order GridUtils.SpiralAnchorIndices yields them from
			// startingIndex. The first anchor passing the predicate wins, and -1 means none did.
			foreach (int anchor_index in GridUtils.SpiralAnchorIndices(this, startingIndex))
			{
				// Convert index into x/y coords.
				int x = anchor_index % Width;
				int y = anchor_index / Width;

				rectBounds.x = x;
				rectBounds.y = y;

				if (predicate(rectBounds))
				{
					return anchor_index;
				}
			}

			return -1;
		}

		/// <summary>
		/// Checks whether the inputted start coordinates are valid, and then checks its bounds using the inputted placeable
		/// against the grid's cells to check whether every cell under the placeable has the given flag.
		/// </summary>
		/// <param name="startX">The top left cell's x offset.</param>
		/// <param name="startY">The top left cell's y offset.</param>
		/// <param name="placeable">The placeable we want to use the cell bounds from.</param>
		/// <param name="flag">The flag every cell has to have.</param>
		/// <returns></returns>
		public bool AreCellFlagsCompatible(int startX, int startY, IPlaceable placeable, Cell.CellFlags flag)
		{
			if (placeable == null)
			{
				return false;
			}

			// Invalid if the starting coords are out of bounds.
			if (startX < 0 || startX >= Width || startY < 0 || startY >= Height)
			{
				return false;
			}

			int cellIndex = -1;

			for (int y = startY; y < startY + placeable.CellHeight; ++y)
			{
				for (int x = startX; x < startX + placeable.CellWidth; ++x)
				{
					// +x = +y*Width by the y = +rowsdown, and x = +columnsright
					cellIndex = MathUtils.IndexFromCoords(x, y, Width);
					if (cellIndex < 0 || cellIndex >= cells.Count)
					{
						return false;
					}
					
					Cell cell = cells[cellIndex] as Cell;
					if (! DoesCellHaveFlag(cell, flag))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns a list of placeables that live inside the given cell bounds.
		/// </summary>
		/// <param name="bounds">The cell bounds to check against found PlacableMapData objects in the grid.</param>
		/// <returns>Returns a list of overlapping PlaceableMapData objects in the grid when given cell bounds.</returns>
		public List<IPlaceable> GetPlaceablesInGridSpaceBounds(Rect bounds)
		{
			List<IPlaceable> placeables = new List<IPlaceable>();

			foreach (Placeable placeable in PlaceableMap.Values)
			{
				if (placeable.AnchorCellIndex < 0)
				{
					continue;
				}

				// If we find a cell that overlaps with our user defined bounds, let's add it to the list.
				if (IsPlaceableInGridSpaceBounds(placeable, bounds))
				{
					placeables.Add(placeable);
				}
			}

			return placeables;
		}

		/// <summary>
		/// Returns a list of placeables that live inside the given world bounds.
		/// </summary>
		/// <param name="bounds">The world bounds to check against found Placeable objects in the grid.</param>
		/// <returns>Returns a list of overlapping Placeable objects in the grid when given world bounds.</returns>
		public List<IPlaceable> GetPlaceablesInWorldSpacesBounds(Rect bounds)
		{
			List<IPlaceable> placeables = new List<IPlaceable>();

			foreach (Placeable placeable in PlaceableMap.Values)
			{
				if (placeable.AnchorCellIndex < 0)
				{
					continue;
				}

				// If we find a cell that overlaps with our user defined bounds, let's add it to the list.
				if (IsPlaceableInWorldSpaceBounds(placeable, bounds))
				{
					placeables.Add(placeable);
				}
			}

			return placeables;
		}

		/// <summary>
		/// Returns a single placeable that lives inside the given cell bounds.
		/// </summary>
		/// <param name="bounds">The cell bounds to check against found PlacableModel objects in the grid.</param>
		/// <returns>Returns a list of overlapping PlaceabelModel objects in the grid when given cell bounds.</returns>
		public Placeable GetPlaceableInGridSpaceBounds(Rect bounds)
		{
			foreach (Placeable placeable in PlaceableMap.Values)
			{
				if (placeable.AnchorCellIndex < 0)
				{
					continue;
				}

				// If we find a cell that overlaps with our user defined bounds, let's add it to the list.
				if (IsPlaceableInGridSpaceBounds(placeable, bounds))
				{
					return placeable;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns whether or not the given cell is a part of a placeable.
		/// </summary>
		/// <param name="cell">The cell that would be checked against placeable ids.</param>
		/// <returns>Returns whether or not the given cell is a part of a placeable.</returns>
		public bool IsPlaceableInCell(Cell cell)
		{
			return string.IsNullOrEmpty(cell.PlaceableId) == false;
		}

		/// <summary>
		/// Returns the found placeable in the given cell.
		/// </summary>
		/// <param name="cell">The cell.</param>
		/// <returns>Returns a PlaceableModel object of the found placeable that lives in the given cell.</returns>
		public PlaceableModel GetPlaceableModelInCell(Cell cell)
		{
			return WorldManager.CurrentWorldModel.GetPlaceableModel(cell.PlaceableId);
		}

		/// <summary>
		/// Returns whether or not the given placeable can be placed in the given cell coords.
		/// </summary>
		/// <param name="cellX">The x cell coord.</param>
		/// <param name="cellY">The y cell coord.</param>
		/// <param name="placeable">The placeable we want to check against.</param>
		/// <returns>Returns whether or not the given placeable can be placed in the given cell coords.</returns>
		public bool CanPlaceableBePlaced(int cellX, int cellY, IPlaceable placeable)
		{
			if (placeable == null)
			{
				return false;
			}

			// Return false if the given placeable can't be placed in a region.
			if (CanPlaceableBePlacedInRegion((Placeable)placeable) == false)
			{
				return false;
			}
			
			// Grab the placeable's current bounds.
			Rect bounds = new Rect(cellX, cellY, placeable.CellWidth, placeable.CellHeight);

			// Return false if the grid space bounds are not valid.
			if (GridUtils.IsGridSpaceBoundsEncasedByGrid(this, bounds) == false)
			{
				return false;
			}

			// Return false if the grid already has something in that space.
			if (IsGridSpaceBoundsOccupied(bounds, placeable))
			{
				return false;
			}
			// Return false if the grid's cell is incompatible with the placeable's type.
			if (!IsPlaceableTypeCompatible(cellX, cellY, placeable))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Snaps the world space position of the placeable to its designated cell anchor position.
		/// </summary>
		/// <param name="placeable">The placeable we want to snap.</param>
		public void SnapPlaceableToAnchorCellPosition(IPlaceable placeable)
		{
			if (placeable == null)
			{
				return;
			}

			(placeable as Placeable).CachedTransform.position = GetSnappedPlaceablePosition(placeable);
		}

		/// <summary>
		/// Assigns the anchor cell index for the given placeable, if it can be placed on the given cell.
		/// </summary>
		/// <param name="x">Cell's X index.</param>
		/// <param name="y">Cell's y index.</param>
		/// <param name="placeable">The placeable we want to check against and place.</param>
		/// <returns>Returns whether or not the placeable could be placed on the cell.</returns>
		public bool PositionPlaceableOnCell(int x, int y, IPlaceable placeable)
		{
			if (placeable == null)
			{
				return false;
			}

			if (!CanPlaceableBePlaced(x, y, placeable))
			{
				return false;
			}

			// Store the index on the placeable.
			placeable.AnchorCellIndex = GridUtils.GetCellIndex(this, x, y);

			// Position the placeable accordingly by snapping it to its anchoring cell index.
			(placeable as Placeable).ParentGrid = this;
			// The anchor is stored before snapping because the snapped position is computed from
			// AnchorCellIndex. Cell claims and the placeable map are not updated here.
			SnapPlaceableToAnchorCellPosition(placeable);

			return true;
		}

		/// <summary>
		/// Returns whether or not the placeable is inside the given cell bounds.
		/// </summary>
		/// <param name="placeable">The placeable we want to check the ocupany on.</param>
		/// <param name="bounds">The cell bounds we want to check against.</param>
		/// <returns>Returns whether or not the placeable is inside the given cell bounds.</returns>
		public bool IsPlaceableInGridSpaceBounds(IPlaceable placeable, Rect bounds)
		{
			if (placeable == null)
			{
				return false;
			}
			// Rect.Overlaps uses strict comparisons, so footprints that only share an edge, such
			// as (0,0,2,2) and (2,0,2,2), do not count as overlapping.
			return bounds.Overlaps(placeable.CellBounds);
		}

		/// <summary>
		/// Returns whether or not the placeable is inside the given world bounds.
		/// </summary>
		/// <param name="placeable">The placeable we want to check the ocupany on.</param>
		/// <param name="bounds">The world bounds we want to check against.</param>
		/// <returns>Returns whether or not the placeable is inside the given world bounds.</returns>
		public bool IsPlaceableInWorldSpaceBounds(IPlaceable placeable, Rect bounds)
		{
			if (placeable == null)
			{
				return false;
			}

			// allowInverse is needed because world rects here, like GetWorldSpaceBounds, carry a
			// negative height.
			return bounds.Overlaps(placeable.ExpandedWorldBounds, true);
		}

		/// <summary>
		/// Checks whether there is a placeable in the supplied grid space bounds already.
		/// </summary>
		public bool IsGridSpaceBoundsOccupied(Rect bounds, IPlaceable placeableToIgnore = null)
		{
			foreach (Placeable placeable in PlaceableMap.Values)
			{
				if (placeable == placeableToIgnore)
				{
					continue;
				}

				// If we find something, return immediately.
				if (IsPlaceableInGridSpaceBounds(placeable, bounds))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns a list of cells found underneath the given placeable.
		/// </summary>
		/// <param name="placeable">The placeable we're going to check for.</param>
		/// <returns>Returns a list of cells found underneath the given placeable.</returns>
		public List<Cell> GetCellsUnderPlaceable(Placeable placeable)
		{
			if (placeable == null)
			{
				return null;
			}

			List<Cell> result = new List<Cell>();
			Rect bounds = placeable.WorldBounds;
			Vector2 topLeftCoords = GetCellCoordsAtWorldPosition(new Vector3(bounds.xMin, cachedTransform.position.y, bounds.yMin));

			for (int x = (int)topLeftCoords.x; x < (int)topLeftCoords.x + placeable.CellWidth; ++x)
			{
				for (int y = (int)topLeftCoords.y; y < (int)topLeftCoords.y + placeable.CellHeight; ++y)
				{
					int cellIndex = MathUtils.IndexFromCoords(x, y, Width);
					if (cellIndex < 0 || cellIndex >= cells.Count)
					{
						continue;
					}

					result.Add(cells[cellIndex] as Cell);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns a list of cells found underneath the given grid space bounds.
		/// </summary>
		/// <param name="gridSpaceBounds">The grid space bounds we're going to check for.</param>
		/// <returns>Returns a list of cells found underneath the given grid space bounds.</returns>
		public List<Cell> GetCellsUnderGridSpaceBounds(Rect gridSpaceBounds)
		{
			List<Cell> result = new List<Cell>();

			for (int x = (int)gridSpaceBounds.x; x < (int)gridSpaceBounds.x + gridSpaceBounds.width; ++x)
			{
				for (int y = (int)gridSpaceBounds.y; y < (int)gridSpaceBounds.y + gridSpaceBounds.height; ++y)
				{
					int cellIndex = MathUtils.IndexFromCoords(x, y, Width);
					if (cellIndex < 0 || cellIndex >= cells.Count)
					{
						continue;
					}

					result.Add(cells[cellIndex] as Cell);
				}
			}

			return result;
		}

		public bool IsWorldSpaceBoundsOccupied(Rect bounds, IPlaceable placeableToIgnore = null)
		{
			foreach (Placeable placeable in PlaceableMap.Values)
			{
				if (placeable == placeableToIgnore)
				{
					continue;
				}

				// If we find something, return immediately.
				if (IsPlaceableInWorldSpaceBounds(placeable, bounds))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks whether the inputted start coordinates are valid, and then checks its bounds using the inputted placeable
		/// against the grid's cells to check whether the placeable type is compatible with the cell type.
		/// </summary>
		/// <example>
		/// For example: Suppose a soil cell type exists that only allows plants to be placed and two placeables exist: planted dirt and floor.
		/// In addition, the floor placeable has only a 2x2 expanded bounds, while the planted dirt placeable has a 3x1 expanded bounds.
		/// The grid has four soil cells allocated and three grass cells allocated.
		/// The UI has selected the floor placeable and is hovering over a grid cell. Here are the validity states:
		/// 
		/// In this grid, the valid coordinate pairs for the given placeable, if we check a 2x2 pair, are:
		/// (0,0), (0,1), (1,0), (1,1), (0,2), (2,0), (1,2), (2,1).
		/// 
		/// If we check a 3x1 pair, the valid coordinate pairs are:
		/// (0,0), (0,1), (0,2), (1,0), (1,1), (1,2), (2,0), (2,1), (2,2)
		/// </example>
		/// <param name="startX">The top left cell's x offset.</param>
		/// <param name="startY">The top left cell's y offset.</param>
		/// <param name="placeable">The placeable we want to use the expanded cell bounds from.</param>
		/// <returns></returns>
		public bool IsPlaceableTypeCompatible(int startX, int startY, IPlaceable placeable)
		{
			if (placeable == null)
			{
				return false;
			}

			// Invalid if the starting coords are out of bounds.
			if (startX < 0 || startX >= Width || startY < 0 || startY >= Height)
			{
				return false;
			}

			int cellIndex = -1;

			for (int y = startY; y < startY + placeable.CellHeight; ++y)
			{
				for (int x = startX; x < startX + placeable.CellWidth; ++x)
				{
					// +x = +y*Width by the y = +rowsdown, and x = +columnsright
					cellIndex = MathUtils.IndexFromCoords(x, y, Width);
					if (cellIndex < 0 || cellIndex >= cells.Count)
					{
						return false;
					}

					Cell cell = cells[cellIndex] as Cell;
					if (!IsPlaceableTypeCompatibleWithCellType(placeable.PlaceableTypeId, cell.CellTypeId))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Checks whether the given placeable bounds are within all unlocked regions.
		/// </summary>
		public bool CanPlaceableBePlacedInRegion(Placeable placeable)
		{
			if (placeable == null)
			{
				return false;
			}

			// Cells outside the grid are skipped by GetCellsUnderPlaceable, so only the in-grid
			// part of the footprint is checked.
			List<Cell> cellsUnder = GetCellsUnderPlaceable(placeable);
			if (cellsUnder == null)
			{
				return false;
			}

			for (int i = 0; i < cellsUnder.Count; i++)
			{
				if (RegionManager.IsCellInUnlockedRegion(cellsUnder[i]) == false)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks whether the given grid space bounds are within all unlocked regions.
		/// </summary>
		public bool CanPlaceableBePlacedInRegion(Rect gridSpaceBounds)
		{
			// Cells outside the grid are skipped rather than failing, so a footprint entirely off
			// the grid yields an empty list and passes this check.
			List<Cell> cellsUnder = GetCellsUnderGridSpaceBounds(gridSpaceBounds);
			if (cellsUnder == null)
			{
				return false;
			}

			for (int i = 0; i < cellsUnder.Count; i++)
			{
				if (RegionManager.IsCellInUnlockedRegion(cellsUnder[i]) == false)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks whether or not a placeable is compatible with the cell that its anchor cell is positioned on top of.
		/// </summary>
		/// <param name="placeable">The placeable we will check against if it's type is compatible with the cell the anchor index is on top of.</param>
		/// <returns>Returns whether or not the placeable is compatible with the grid.</returns>
		public bool IsPlaceableTypeCompatible(IPlaceable placeable)
		{
			if (placeable == null)
			{
				return false;
			}

			// Reads the top-left cell of the placeable's own grid, so the placeable must have a
			// Grid. That cell's world position is then converted to this grid's coordinates.
			Cell cell = (placeable as Placeable).Grid.GetTopLeftCell() as Cell;
			if (cell == null)
			{
				return false;
			}

			Vector2 newCoords = GetCellCoordsAtWorldPosition(cell.Position);
			return IsPlaceableTypeCompatible((int)newCoords.x, (int)newCoords.y, placeable);
		}

		/// <summary>
		/// </summary>
		/// <param name="position">Returns the cell at the given world space position.</param>
		/// <returns>Returns the cell.</returns>
		public ICell GetCellAtWorldPosition(Vector3 position)
		{
			int cellIndex = GetCellIndexAtWorldPosition(position);
			if (cellIndex < 0 || cellIndex >= cells.Count)
			{
				return null;
			}

			// The range check is against the raw index, which is then mapped through the
			// orientation list.
			return GetCellAtIndex(cellIndex);
		}

		/// <summary>
		/// </summary>
		/// <param name="index">Returns the cell index at the given world space position.</param>
		/// <returns>Returns the cell.</returns>
		public int GetOrientedCellIndex(int index)
		{
			if (indexOrientationList != null)
			{
				// Indices outside the list pass through unchanged.
				if (index < 0 || index >= indexOrientationList.Length)
				{
					return index;
				}

				return indexOrientationList[index];
			}

			return index;
		}

		/// <summary>
		/// </summary>
		/// <param name="orientedIndex">Returns the unoriented 1D index for the iven oriented 1D index.</param>
		public int GetUnorientedCellIndex(int orientedIndex)
		{
			if (indexOrientationList != null)
			{
				if (orientedIndex < 0 || orientedIndex >= indexOrientationList.Length)
				{
					return orientedIndex;
				}

				// Linear search for the inverse mapping, costing O(Width*Height) per call.
				for (int i = 0; i < indexOrientationList.Length; ++i)
				{
					if (indexOrientationList[i] == orientedIndex)
					{
						return i;
					}
				}
			}

			return orientedIndex;
		}

		/// <summary>
		/// Returns the cell's x and y coords of the given world space position.
		/// </summary>
		public Vector2 GetCellCoordsAtWorldPosition(Vector3 position)
		{
			Rect bounds = GetWorldSpaceBounds();
			// The world rect has a negative height, so yMin is the top edge (larger z) and yMax -
			// yMin is negative, which makes the row grow as z decreases. Example: grid at the
			// origin, Width 10, Height 8, point x 0.5, z 1.5. The column is (0.5+5)*10/10 = 5 and
			// the row is (1.5-4)*8/-8 = 2.5, truncated to 2. The int cast truncates toward zero,
			// so a point up to one cell outside the left or top edge still yields 0.
			int index_x = (int)((position.x - bounds.xMin)*Width/(bounds.xMax - bounds.xMin));
			int index_y = (int)((position.z - bounds.yMin)*Height/(bounds.yMax - bounds.yMin));

			return new Vector2(index_x, index_y);
		}

		/// <summary>
		/// Returns the cell's one dimensional index of the found cell at the given world space position.
		/// </summary>
		public int GetCellIndexAtWorldPosition(Vector3 position)
		{
			Vector2 cellCoord = GetCellCoordsAtWorldPosition(position);
			return MathUtils.IndexFromCoords(cellCoord, Width);
		}

		/// <summary>
		/// Returns whether or not the given world space position is inside the bounds of this grid.
		/// </summary>
		public bool ContainsWorldSpacePosition(Vector3 position)
		{
			return RectTransformUtils.ContainsInclusive(GetWorldSpaceBounds(), new Vector2(position.x, position.z), true);
		}

		/// <summary>
		/// Returns whether or not the given world space position is inside the bounds of this grid.
		/// </summary>
		public bool Contains2DWorldSpacePosition(Vector3 position)
		{
			return RectTransformUtils.ContainsInclusive(GetWorldSpaceBounds(), new Vector2(position.x, position.z), true);
		}

		/// <summary>
		/// Returns the Rect that represents the starting point of where this grid's cells could possibly live.
		/// </summary>
		public Rect GetWorldSpaceBounds()
		{
			float gridWidth = Width;
			float gridHeight = Height;
			// Anchored at the top-left corner (min x, max z) with a negative height, so row 0 sits
			// at the largest z. Code that consumes this rect has to accept inverted rects.
			Vector2 position = new Vector2(cachedTransform.position.x - gridWidth/2f, cachedTransform.position.z + gridHeight/2f);
			Vector2 size = new Vector2(gridWidth, -gridHeight);

			return new Rect(position, size);
		}

		/// <summary>
		/// Returns the Rect that represents the starting point of where this grid's cells could possibly live, taking room for expanded placeables
		/// into consideration.
		/// </summary>
		public Rect GetExpandedWorldSpaceBounds()
		{
			float gridWidth = Width;
			float gridHeight = Height;
			Vector2 position = new Vector2(cachedTransform.position.x - gridWidth/2f, cachedTransform.position.z + gridHeight/2f);
			Vector2 size = new Vector2(gridWidth, -gridHeight);

			return new Rect(position, size);
		}

		/// <summary>
		/// Returns whether or not the inputted 1D cell index is even within the grid's range of indexes.
		/// </summary>
		public bool IsCellIndexValid(int index)
		{
			return index >= 0 && index < Width*Height;
		}

		/// <summary>
		/// Returns whether or not the inputted 2D cell coordinates are valid, and result in a 1D cell index that is valid.
		/// </summary>
		public bool IsCellCoordsValid(int x, int y)
		{
			return x >= 0 && x <= Width-1 && y >= 0 && y <= Height-1;
		}

		/// <summary>
		/// Returns a Cell at position zero.
		/// </summary>
		public ICell GetTopLeftCell()
		{
			// Returns the cell that oriented index 0 maps to. An empty cell list gives null.
			if (cells.Count == 0)
				return null;
				
			int index = indexOrientationList[0];
			return cells[index];
		}

		/// <summary>
		/// Rotates the grid and the cells inside the grid a total of 90 degrees. Only useful for grids that are apart of placeables.
		/// </summary>
		/// <param name="clockwise">If true, the grid will rotate clockwise. Otherwise, it will rotate counter clockwise.</param>
		public void Rotate(bool clockwise)
		{
			if (ParentPlaceable == null)
			{
				return;
			}

			// Resets the list to identity first, so each call rotates from the unrotated layout
			// and repeated calls never compound.
			CreateIndexOrientationList();

			// Starts from the model's unrotated size rather than Width and Height, which already
			// reflect the final orientation. The swap after each step tracks the size of the
			// intermediate layout.
			int width = GridModel == null ? 0 : GridModel.Width;
			int height = GridModel == null ? 0 : GridModel.Height;

			PrintIndexOrientationMap(PlaceableUtils.Orientation.NORTH, width, height);

			// Clockwise applies one quarter turn per step, from 0 up to the orientation's integer
			// value. Counterclockwise runs exactly one step. For an orientation whose value is 3,
			// clockwise turns three times and counterclockwise turns once.
			int start = clockwise ? 0 : (int)ParentPlaceable.Orientation - 1;
			for (int i = start; i < (int)ParentPlaceable.Orientation; ++i)
			{
				if (clockwise)
				{
					RotateClockwise(width, height);
				}
				else
				{
					RotateCounterClockwise(width, height);
				}

				int temp = width;
				width = height;
				height = temp;

				PrintIndexOrientationMap((PlaceableUtils.Orientation)(i + 1), width, height);
			}
		}

		/// <summary>
		/// Rotates the grid and cells inside the grid 90 degrees clockwise.
		/// </summary>
		public void RotateClockwise(int width, int height)
		{
			if (ParentPlaceable == null)
			{
				return;
			}

			// Cache the index mapping.
			int[,] indexMap = Get2DIndexMapFromList(width, height);

			int index = 0;
			for (int x = 0; x < width; ++x)
			{
				for (int y = 0; y < height; ++y)
				{
					// Writes the new list column by column, reading each column bottom to top, so
					// the result is row-major with the old height as its new width. Example: width
					// 3, height 2 and an identity list [0..5] give [3,0,4,1,5,2], which is rows
					// [3,0], [4,1], [5,2].
					indexOrientationList[index] = indexMap[x, height - 1 - y];
					index++;
				}
			}
		}

		/// <summary>
		/// Rotates the grid and cells inside the grid 90 degrees counter clockwise.
		/// </summary>
		public void RotateCounterClockwise(int width, int height)
		{
			if (ParentPlaceable == null)
			{
				return;
			}

			// Cache the index mapping.
			int[,] indexMap = Get2DIndexMapFromList(width, height);

			int index = 0;
			for (int x = 0; x < width; ++x)
			{
				for (int y = 0; y < height; ++y)
				{
					// Reads columns starting from the right, each from top to bottom. Width 3,
					// height 2 and an identity list give [2,5,1,4,0,3], which is rows [2,5],
					// [1,4], [0,3] of the new width 2.
					indexOrientationList[index] = indexMap[width - 1 - x, y];
					index++;
				}
			}
		}

		private void PrintIndexOrientationMap(PlaceableUtils.Orientation orientation, int width, int height)
		{
		}

		/// <summary>
		/// Width of grid.
		/// </summary>
		public int Width
		{
			get
			{
				if (ParentPlaceable != null)
				{
					// EAST and WEST swap the model's dimensions. A missing model gives 0.
					switch (ParentPlaceable.Orientation)
					{
						case PlaceableUtils.Orientation.NORTH:
						case PlaceableUtils.Orientation.SOUTH:
							return GridModel == null ? 0 : GridModel.Width;
						case PlaceableUtils.Orientation.EAST:
						case PlaceableUtils.Orientation.WEST:
							return GridModel == null ? 0 : GridModel.Height;
					}
				}

				return GridModel == null ? 0 : GridModel.Width;
			}
		}

		/// <summary>
		/// Height of grid.
		/// </summary>
		public int Height
		{
			get
			{
				if (ParentPlaceable != null)
				{
					switch (ParentPlaceable.Orientation)
					{
						case PlaceableUtils.Orientation.NORTH:
						case PlaceableUtils.Orientation.SOUTH:
							return GridModel == null ? 0 : GridModel.Height;
						case PlaceableUtils.Orientation.EAST:
						case PlaceableUtils.Orientation.WEST:
							return GridModel == null ? 0 : GridModel.Width;
					}
				}

				return GridModel == null ? 0 : GridModel.Height;
			}
		}

		/// <summary>
		/// (grid)List of cells
		/// </summary>
		public List<ICell> Cells
		{
			get { return cells; }
		}

		/// <summary>
		/// (grid)List of cells in a non-interface list
		/// </summary>
		public List<Cell> CastedCells
		{
			get
			{
				List<Cell> result = new List<Cell>();
				for (int i = 0; i < cells.Count; ++i)
				{
					result.Add(cells[i] as Cell);
				}

				return result;
			}
		}

		/// <summary>
		/// Returns a list of placeables that live on this grid.
		/// </summary>
		public List<IPlaceable> Placeables
		{
			get
			{
				List<IPlaceable> placeables = placeableMap.Values.Cast<IPlaceable>().ToList();
				return placeables;
			}
		}

		/// <summary>
		/// </summary>
		/// <param name="id">The marker id.</param>
		/// <returns>Returns the marker or null if it doesn't exist in this grid or its children.</returns>
		public IMarker GetMarker(string id)
		{
			IMarker marker;
			// TryGetValue throws on a null id.
			return Markers.TryGetValue(id, out marker) ? marker : null;
		}

		/// <summary>
		/// Returns a position that can be located across the boundaries this grid.
		/// </summary>
		public Vector3 GetRandomPosition()
		{
			// Get the min and max x and y coords.
			float minx = (cachedTransform.position.x - (Width/2f));
			float maxx = (cachedTransform.position.x + (Width/2f));
			float maxy = (cachedTransform.position.z + (Height/2f));
			float miny = (cachedTransform.position.z - (Height/2f));			

			// Get a random x and y postion between the min and max coords.
			float x = UnityEngine.Random.Range(minx, maxx);
			float y = UnityEngine.Random.Range(maxy, miny);

			// Return the new position.
			return new Vector3(x, cachedTransform.position.y, y);
		}

		/// <summary>
		/// Returns a position that can be located across the boundaries this grid.
		/// </summary>
		public Vector3 GetRandomWalkablePosition()
		{
			if (IsWalkable() == false)
			{
				return CachedTransform.position;
			}

			ICell[] unlockedCells = GetCellsInUnlockedRegions();
			// Walkable cells in unlocked regions are preferred, and the whole grid is used only
			// when the unlocked regions contain no cells at all. If unlocked cells exist but none
			// is walkable, the sequence is empty and the grid's position is returned.
			IEnumerable<ICell> randomCells =
					(unlockedCells.Any()
								? unlockedCells.Where(c => DoesCellHaveFlag(c, Cell.CellFlags.WALKABLE)) // From unlocked Regions
								: GetCellsWithFlag(Cell.CellFlags.WALKABLE) // From grid
					).OrderBy(_ => UnityEngine.Random.value); // Shuffle

			// OrderBy with a random key shuffles the whole sequence before the first element is
			// taken, so the cost grows with the candidate count.
			ICell randomCell = randomCells.FirstOrDefault();
			if (randomCell == null)
			{
				// If no cell was found, return the current grid position
				return CachedTransform.position;
			}

			Vector3 randomNodePosition;
			// The chosen cell is snapped to the nearest pathfinding node, and y is then forced to
			// the grid's height.
			gridGraphController.GetNearestNodePositionFromWorldPosition(((Cell) randomCell).Position, out randomNodePosition);
			randomNodePosition.y = CachedTransform.position.y;
			return randomNodePosition;
		}
		
		/// <summary>
		/// Returns a cell that can be located across the boundaries this grid.
		/// </summary>
		public Cell GetRandomWalkableCell()
		{
			if (IsWalkable() == false)
			{
				return null;
			}

			IEnumerable<ICell> cells = GetCellsWithFlag(Cell.CellFlags.WALKABLE);
			// Unlike GetRandomWalkablePosition, this ignores regions.
			return cells.OrderBy(_ => UnityEngine.Random.value).Cast<Cell>().FirstOrDefault(); // Shuffle
		}

		/// <summary>
		/// Updates the placeable map from the scene's hierchery.
		/// </summary>
		public void UpdatePlaceableMap()
		{
			placeableMap.Clear();
			for (int i = 0; i < placeableContainer.childCount; ++i)
			{
				Placeable placeable = placeableContainer.GetChild(i).GetComponent<Placeable>();
				if (placeable == null)
				{
					continue;
				}

				// Dictionary.Add throws if two children share a model id. Only direct children of
				// the Placeables container are seen, so a placeable must be reparented before this
				// runs.
				placeableMap.Add(placeable.PlaceableModel.Id, placeable);
			}
		}

		/// <summary>
		/// Returns the map of placable ids to placeble objects.
		/// </summary>
		public Dictionary<string, Placeable> PlaceableMap
		{
			get { return placeableMap; }
		}

		/// <summary>
		/// Gets or sets the id of the grid.
		/// The original intention of this field is to be unique to the grid placed in the scene.
		/// This is helpful for lookups for grid-specific referencing in the managers.
		/// Subclasses may or may not choose to supply unique ids for their respective grids.
		/// </summary>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Returns the grid's model.
		/// </summary>
		public GridModel GridModel
		{
			get { return gridModel; }
		}

		/// <summary>
		/// Positions the placeable at the given world position.
		/// </summary>
		/// <param name="worldPos"></param>
		/// <param name="placeable"></param>
		/// <returns></returns>
		public bool PositionPlaceableAtWorldPosition(Vector3 worldPos, IPlaceable placeable)
		{
			if (placeable == null)
			{
				return false;
			}

			if (!CanPlaceableBePlaced(placeable, PlaceableValidityFlags.Default))
			{
				return false;
			}

			Cell cell = GetCellAtWorldPosition(worldPos) as Cell;
			if (cell == null)
			{
				return false;
			}

			// Store the index on the placeable.
			placeable.AnchorCellIndex = cell.Index;

			// Position the placeable accordingly by snapping it to its anchoring cell index.
			(placeable as Placeable).ParentGrid = this;
			// Snapping reads the anchor just stored. Cell claims and the placeable map are not
			// updated here.
			SnapPlaceableToAnchorCellPosition(placeable);

			return true;
		}

		/// <summary>
		/// Checks whether placeable can be placed on this grid.
		/// </summary>
		/// <param name="placeable"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
		public bool CanPlaceableBePlaced(IPlaceable placeable, PlaceableValidityFlags flags = PlaceableValidityFlags.Default)
		{
			// The region check casts to Placeable, so callers must pass a Placeable unless
			// IgnoreRegion is set.
			if (placeable == null)
			{
				return false;
			}

			// Return false if the given placeable can't be placed in a region.
			if ((flags & PlaceableValidityFlags.IgnoreRegion) == 0 && CanPlaceableBePlacedInRegion((Placeable)placeable) == false)
			{
				return false;
			}

			// Grab the grid and placeable's quad bounds.
			Rect gridBounds = GetWorldSpaceBounds();
			Rect placeableBounds = placeable.WorldBounds;
			Rect placeableCellBounds = placeable.CellBounds;

			// Return false if the new placeable is out of bounds.
			if ((flags & PlaceableValidityFlags.IgnoreWorldBounds) == 0 && RectTransformUtils.ContainsInclusive(gridBounds, placeableBounds, true) == false)
			{
				return false;
			}

			// Return false if the grid already has something in that space.
			if ((flags & PlaceableValidityFlags.IgnoreBoundsOccupied) == 0 && IsWorldSpaceBoundsOccupied(placeableBounds, placeable))
			{
				return false;
			}

			// Return false if the grid's cell is incompatible with the placeable's type.
			if ((flags & PlaceableValidityFlags.IgnoreTypeCompatibility) == 0 && !IsPlaceableTypeCompatible(placeable))
			{
				return false;
			}

			// Return false if the placeable's footprint overlaps spaces where the placeable cell flag isn't set.
			if ((flags & PlaceableValidityFlags.ValidatePlaceableCellFlag) != 0 && !AreCellFlagsCompatible((int)placeableCellBounds.x, (int)placeableCellBounds.y, placeable, Cell.CellFlags.PLACEABLE))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Used to determine sorting of cells on their closestness to the top left corner.
		/// </summary>
		/// <param name="a">Cell A</param>
		/// <param name="b">Cell B</param>
		/// <returns>Returns -1 if Cell A is closer, 0 if they are both equal distances, and 1 if Cell B is closer.</returns>
		private int SortCellsOnPosition(ICell a, ICell b)
		{
			// Distance is measured to the grid's top-left corner (min x, max z).
			Vector3 zeroPos = cachedTransform.position;
			zeroPos.x -= Width/2f;
			zeroPos.z += Height/2f;

			Vector3 aPos = (a as Cell).Position;
			Vector3 bPos = (b as Cell).Position;

			float aDist = Vector3.Distance(zeroPos, aPos);
			float bDist = Vector3.Distance(zeroPos, bPos);

			if (aDist < bDist)
			{
				return -1;
			}

			if (aDist > bDist)
			{
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Returns whether or not a placeable is compatible with the given cell type.
		/// </summary>
		/// <param name="placeableTypeId">The placeable type id we want to "find" in the CellTypeDef's placeableTypeIds list.</param>
		/// <param name="cellTypeId">The cell type id we want to pull back from the manager.</param>
		/// <returns>Returns whether or not the placeable type id is compatible with the cell type id.</returns>
		public bool IsPlaceableTypeCompatibleWithCellType(string placeableTypeId, string cellTypeId)
		{
			// A missing id on either side imposes no restriction.
			if (string.IsNullOrEmpty(placeableTypeId) || string.IsNullOrEmpty(cellTypeId))
			{
				return true;
			}

			// Empty is allowed on either spectrum.
			if (cellTypeId == ICell.EMPTY_ID || cellTypeId == ICell.EMPTY_STR)
			{
				return true;
			}

			// Otherwise, let's get the cellTypeDef from the manager.
			CellTypeDef cellTypeData = CellTypeManager.GetCellTypeDef(cellTypeId);
			if (cellTypeData == null)
			{
				logger.Warn(string.Format("Trying to get a CellTypeDef with id '{0}' but it doesn't exist!", cellTypeId));
				// An unknown cell type rejects every placeable type.
				return false;
			}

			// A cell type with no listed placeable types accepts all of them.
			if (cellTypeData.PlaceableTypeIds.Count == 0)
			{
				return true;
			}

			// If we find a match, return true.
			for (int i = 0; i < cellTypeData.PlaceableTypeIds.Count; ++i)
			{
				if (placeableTypeId == cellTypeData.PlaceableTypeIds[i])
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Gets a snapped placeable position given an anchor cell index.
		/// </summary>
		public Vector3 GetSnappedPlaceablePosition(IPlaceable placeable)
		{
			if (placeable == null)
			{
				return Vector3.zero;
			}

			// Centre of the footprint, with row 0 at the top (largest z). Example: grid at the
			// origin, Width 10, Height 8, anchor 23, 2x2 footprint. That is column 3, row 2, so x
			// = (3 - 5) + 1 = -1 and z = -(2 - 4 + 1) = 1.
			float snapX = cachedTransform.position.x + ((placeable.AnchorCellIndex%Width) - (Width/2f)) + (placeable.CellWidth/2f);
			float snapY = cachedTransform.position.y;
			float snapZ = cachedTransform.position.z - ((placeable.AnchorCellIndex/Width) - (Height/2f) + (placeable.CellHeight/2f));

			return new Vector3(snapX, snapY, snapZ);
		}

		/// <summary>
		/// Returns all cells in all unlocked regions for this grid
		/// </summary>
		public ICell[] GetCellsInUnlockedRegions()
		{
			List<string> sectorRegions = RegionManager.GetUnlockedRegions(Id);
			// Region cell ids are used directly as indices into cells, in model order.
			IEnumerable<ICell> cells = sectorRegions.SelectMany(RegionManager.GetCellsInRegion).Select(cellId => this.cells[cellId]);
			return cells.ToArray();
		}


		/// <summary>
		/// Caches the markers.
		/// </summary>
		private void CacheMarkers()
		{
			// ToDictionary throws on duplicate marker ids. Every IMarker component under the
			// Markers child, at any depth, is included.
			Markers = markersContainer != null ? markersContainer.GetComponentsInChildren<MonoBehaviour>()
				.OfType<IMarker>().ToDictionary(marker => marker.Id, marker => marker) : new Dictionary<string, IMarker>();
		}

		/// <summary>
		/// Initializes the grid's terrain.
		/// </summary>
		private void InitTerrain()
		{
			// Terrain init is skipped unless a TerrainGrid is assigned and the model carries
			// terrain data.
			if (terrain != null && gridModel != null && gridModel.TerrainGridModel != null)
			{
				terrain.Init(gridModel.TerrainGridModel);
			}
		}

		/// Cells that exist within placeable bounds, but do not exist in the actual grid are considered empty if
		/// the flag is not set. If the cell exists within the grid and the flag is not set, its considered invalid.
		public bool DoesCellHaveFlag(ICell cell, Cell.CellFlags flag)
		{
			ICell cellWithFlag;
			return DoesCellHaveFlag(cell, flag, out cellWithFlag);
		}

		/// Cells that exist within placeable bounds, but do not exist in the actual grid are considered empty if
		/// the flag is not set. If the cell exists within the grid and the flag is not set, its considered invalid.
		/// CellWithFlag is set to the cell that may contain this flag. Specific for placeables.
		public bool DoesCellHaveFlag(ICell cell, Cell.CellFlags flag, out ICell cellWithFlag)
		{
			cellWithFlag = null;

			if (cell == null)
			{
				return false;
			}

			bool flagSet = false;

			// A cell covered by a placeable known to PlaceableManager answers with the matching
			// cell of that placeable's own grid, so the placeable's layout overrides this grid's
			// flags. When that cell cannot be found, this grid's cell answers instead.
			// cellWithFlag reports which cell was read.
			Placeable parentPlaceable = PlaceableManager.GetPlaceable(cell.PlaceableId);
			if (parentPlaceable == null)
			{
				flagSet = CellUtils.IsFlagSet(cell, flag);
				cellWithFlag = cell;
			}
			else
			{
				int newIndex = MathUtils.ConvertOldIndexToNewRange(cell.Index, parentPlaceable.AnchorCellIndex, Width, parentPlaceable.CellWidth);
				Cell cellAtIndex = GridUtils.GetCellAtIndex(parentPlaceable.Grid, newIndex) as Cell;
				if (cellAtIndex == null)
				{
					flagSet = CellUtils.IsFlagSet(cell, flag);
					cellWithFlag = cell;
				}
				else
				{
					flagSet = CellUtils.IsFlagSet(cellAtIndex, flag);
					cellWithFlag = cellAtIndex;
				}
			}

			return flagSet;
		}

		/// <summary>
		/// Returns the list of cells containing the given flag.
		/// </summary>
		public IEnumerable<ICell> GetCellsWithFlag(Cell.CellFlags flag)
		{
			return cells.Where(cell => DoesCellHaveFlag(cell, flag));
		}

		/// <summary>
		/// Returns whether or not the grid contains a walkable pathfinding map and a walkable notation on its cells. 
		/// </summary>
		public bool IsWalkable()
		{
			// Walkability needs an initialized graph and at least one unlocked region, as well as
			// a walkable cell.
			if (gridGraphController == null || gridGraphController.Initialized == false || RegionManager.GetUnlockedRegions(Id).Count <= 0)
			{
				return false;
			}

			return GetCellsWithFlag(Cell.CellFlags.WALKABLE).Any();
		}

		/// <summary>
		/// Returns whether or not the grid has any walkable portal cells.
		/// </summary>
		public bool HasPortals()
		{
			if (gridGraphController == null || gridGraphController.Initialized == false)
			{
				return false;
			}

			return GetCellsWithFlag(Cell.CellFlags.PORTAL).Any();
		}

		/// <summary>
		/// Given a navigable starting position, return the closest portal that's also navigable, and no obstacles are in the way.
		/// </summary>
		public bool GetClosestNavigablePortal(Vector3 startPos, out Cell portal)
		{
			portal = null;

			NNInfo startNode = AstarPath.active.GetNearest(startPos);
			IEnumerable<Cell> portals = GetCellsWithFlag(Cell.CellFlags.PORTAL)
				.Cast<Cell>()
				.OrderBy(x => x, new CellUtils.DistanceComparer(startPos));

			foreach (Cell candidate in portals)
			{
				NNInfo candidateNode = AstarPath.active.GetNearest(candidate.Position);

				// Portals are tried nearest first. IsPathPossible compares the graph connectivity
				// of the two nearest nodes, so the first portal in the start node's connected area
				// is returned. The query goes to the active AstarPath, not only to this grid's
				// graph.
				if (!PathUtilities.IsPathPossible(startNode.node, candidateNode.node))
					continue;

				portal = candidate;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the frontmost cell in this grid.
		/// </summary>
		public Cell GetFrontmostCell()
		{
			List<ICell> cellList = new List<ICell>(cells);
			cellList.Sort(SortCellsOnFrontmostness);
			// Requires at least one cell. The smallest x wins, with ties broken by the smallest z.
			return cellList[0] as Cell;
		}

		/// <summary>
		/// Sorts cells based on frontmostness. Useful for finding the frontmost cell to enter from.
		/// </summary>
		private int SortCellsOnFrontmostness(ICell a, ICell b)
		{
			Cell cellA = (Cell)a;
			Cell cellB = (Cell)b;

			// closer to camera == "Frontmost"
			if (cellA.Position.x < cellB.Position.x)
			{
				return -1;
			}
			else if (cellA.Position.x > cellB.Position.x)
			{
				return 1;
			}

			if (cellA.Position.z < cellB.Position.z)
			{
				return -1;
			}
			else if (cellA.Position.z > cellB.Position.z)
			{
				return 1;
			}


			return 0;
		}

		/// <summary>
		/// Updates the grid graph at the cell bounds, or if it isn't set, the given placeable.
		/// </summary>
		/// <param name="updatedPlaceable">The placeable whose cell bounds is to be updated.</param>
		/// <param name="placeableChangedGrids">A boolean value that indicates whether the placeable changed grids. Only used when a placeable is transferring grids.</param>
		public void UpdateGridGraph(Placeable updatedPlaceable, bool placeableChangedGrids)
		{
			// Within one grid, both the previous and the current footprint are refreshed, old
			// first, so the vacated area and the occupied area both get updated walkability.
			if (updatedPlaceable == null)
			{
				return;
			}

			// Update the pathfinding grid, if it is initialized.
			if (this.GridGraphController != null)
			{
				// If the placeable has changed grids...
				if (placeableChangedGrids)
				{
					// If we're leaving the grid.
					if (updatedPlaceable.PrevParentGrid == this)
					{
						// When a placeable moves between grids, each grid refreshes only its own
						// side: the grid it left updates the old footprint and the grid it entered
						// updates the new one.
						this.GridGraphController.UpdateGridGraphWalkability(updatedPlaceable.PrevCellBounds, updatedPlaceable.PrevMeshBounds);
					}
					// If we're visiting the grid.
					else
					{
						this.GridGraphController.UpdateGridGraphWalkability(updatedPlaceable.CellBounds, updatedPlaceable.MeshBounds);
					}
				}
				else
				{
					// Update grid at previous position if possible.
					this.GridGraphController.UpdateGridGraphWalkability(updatedPlaceable.PrevCellBounds, updatedPlaceable.PrevMeshBounds);

					// Update grid at new position.
					this.GridGraphController.UpdateGridGraphWalkability(updatedPlaceable.CellBounds, updatedPlaceable.MeshBounds);
				}
			}
		}

		/// <summary>
		/// Updates the grid graph at the cell x and y, z or layer, width, and height, with the mesh bounds as passed in.
		/// </summary>
		/// <param name="cellBounds">The cell bounds x, y, and width, height.</param>
		/// <param name="meshBounds">The mesh bounds from the placeable.</param>
		public void UpdateGridGraph(Rect cellBounds, Bounds meshBounds)
		{
			// Update the pathfinding grid, if it is initialized.
			if (this.GridGraphController != null)
			{
				this.GridGraphController.UpdateGridGraphWalkability(cellBounds, meshBounds);
			}
		}

		#region Fields

		/// <summary>
		/// The id of thie grid
		/// </summary>
		[SerializeField]
		private string id;

		/// <summary>
		/// The terrian config
		/// </summary>
		[SerializeField]
		private TerrainGrid terrain;

		/// <summary>
		/// A list of cells that live on this grid.
		/// Alternative method of accessing children in the absence of the scene hierarchy.
		/// </summary>
		private List<ICell> cells = new List<ICell>();

		/// <summary>
		/// A map of placeables that currently live on this grid, and useful of looking up.
		/// </summary>
		private Dictionary<string, Placeable> placeableMap = new Dictionary<string, Placeable>();

		private Transform cachedTransform;

		private GridModel gridModel;

		private Bounds bounds;

		private Transform placeableContainer;

		private Transform markersContainer;

		private GridGraphController gridGraphController;

		private UnityEngine.Object parentObject;

		private List<AssetLoadProxy> assetLoadProxies = new List<AssetLoadProxy>();

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Grid>();

		// This is used to map real world space to the one-dimensional grid index, and vice-versa.
		private int[] indexOrientationList;

		private BoxCollider boxCollider;

		#endregion
	}
}
