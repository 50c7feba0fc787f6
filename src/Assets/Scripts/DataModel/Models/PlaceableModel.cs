/*
 * Holds one placed object's state together with the config of its current type. It caches values
 * at construction and writes each setter change back into the state dictionary. It owns a child
 * GridModel built from the config and state "grid" entries. Changes on that grid are copied back
 * into this model's state and re-dispatched as this model's change. ChangePlaceableAndBuildingId
 * swaps the config and rebuilds the cache and grid, keeping state-backed values such as anchor and
 * orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using gs.data;
using Kitty.Managers;
using Kitty.Utils;

namespace Kitty.DataModel
{
	public class PlaceableModel : BaseModel, IDisposable
    {
		#region CONSTANTS
		// CONFIG PATH IN STATE
		public const string STATE_PATH = "world.placeables";
		// CONFIG PATH IN GAMESPARKS CONFIG
		public const string CONFIG_PATH = "world.placeables";
		public const string ID_KEY = "id";
		public const string GRID_KEY = "grid";
		public const string PLACEABLE_ID_KEY = "placeableid";
		public const string ANCHOR_CELL_INDEX_KEY = "anchorcellindex";
		public const string ORIENTATION_KEY = "orientation";
		public const string BUILDING_ID_KEY = "buildingid";
		public const string Y_MESH_ROTATION_KEY = "ymeshrotation";
		public const string INSTANCE_DATA_KEY = "instancedata";
		public const string INITIAL_BUILDING_STATE_ID_KEY = "initialbuildingstateid";
		public const string ADOPTED_MARKERS_KEY = "adoptedmarkers";
		public const string EXTRA_DATA_KEY = "extradata";
		#endregion


		#region ACCESSORS
		/// <summary>
		/// Looked up from the manager on every access, keyed by the current building id, so it
		/// follows ChangePlaceableAndBuildingId.
		/// </summary>
		public PlaceableDef Def
		{
			get
			{
				return PlaceableManager.GetPlaceableDefFromBuildingId(cachedBuildingId);
			}
		}
		/// <summary>
		/// -1 when the state has no anchor cell index. The setter updates both the cache and the
		/// state.
		/// </summary>
		public int AnchorCellIndex 
		{ 
			get 
			{ 
				return cachedAnchorCellIndex; 
			} 
			set 
			{ 
				cachedAnchorCellIndex = value;
				SetStateProperty(ANCHOR_CELL_INDEX_KEY, value);
			} 
		}
		public string PlaceableId
		{
			get
			{
				return cachedPlaceableId;
			}
			set
			{
				cachedPlaceableId = value;
				SetStateProperty(PLACEABLE_ID_KEY, value);
			}
		}
		public string BuildingId
		{
			get
			{
				return cachedBuildingId;
			}
			// A null or empty id removes the key from state instead of storing an empty value.
			set
			{
				cachedBuildingId = value;
				if (string.IsNullOrEmpty(cachedBuildingId))
				{
					Data.Del(State, BUILDING_ID_KEY);
				}
				else
				{
					SetStateProperty(BUILDING_ID_KEY, cachedBuildingId);
				}
			}
		}
		public string InitialBuildingStateId
		{
			get
			{
				// Read straight from state on each access, without caching.
				return Data.Opt<string>(State, INITIAL_BUILDING_STATE_ID_KEY);
			}
			set
			{
				SetStateProperty(INITIAL_BUILDING_STATE_ID_KEY, value, string.IsNullOrEmpty);
			}
		}
		public string[] AdoptedMarkers
		{
			get
			{
				// Builds a new array on every call and gives an empty array when the key is
				// absent. A non-string element makes Cast throw InvalidCastException.
				return Data.Opt<IList<object>>(State, ADOPTED_MARKERS_KEY, new string[0]).Cast<string>().ToArray();
			}
		}
		public PlaceableUtils.Orientation Orientation 
		{ 
			get 
			{ 
				// Stored in state as an int; a missing orientation reads as 0.
				return (PlaceableUtils.Orientation)cachedOrientation; 
			} 
			set 
			{ 
				cachedOrientation = (int)value;
				SetStateProperty(ORIENTATION_KEY, cachedOrientation);
			} 
		}
		public int Width { get { return cachedWidth; } }
		public int Height { get { return cachedHeight; } }
		public string IconAssetId { get { return cachedIconAssetId; } }
		public string PlaceableTypeId { get { return cachedPlaceableTypeId; } }
		public string AssetId { get { return cachedAssetId; } }
		public string Id { get; set; }
		public int YMeshRotation { get { return cachedYMeshRotation; } }
		public GridModel ParentGridModel
		{
			get
			{
				return parentGridModel;
			}
			set
			{
				parentGridModel = value;
			}
		}
		public GridModel GridModel
		{
			get
			{
				return gridModel;
			}
		}
		#endregion


		#region CONSTRUCTION
		/// <summary>
		/// configData and stateData are set before CacheGSData and SetupGrid run, because both read
		/// the config and state. The grid is set up last.
		/// </summary>
		public PlaceableModel(string id, IDictionary<string, object> config, IDictionary<string, object> state, IDictionary<string, object> placeablesConfig)
		{
			Id = id;
			configData = config;
			stateData = state;
			CacheGSData();
			SetupGrid(placeablesConfig);
		}

		/// <summary>
		/// Drops the grid and instance data references; HasGridModel reports false afterwards.
		/// </summary>
		public void Dispose()
		{
			gridModel = null;
			parentGridModel = null;
			cachedInstanceData = null;
		}
		#endregion


		#region INTERFACE OVERRIDES
		/// <summary>
		/// Reports this model's asset first, then the assets of its grid.
		/// </summary>
		public override void GetAssetIds(Action<string> addAsset)
		{
			if (AssetId != null)
			{
				addAsset(AssetId);
			}
			if (gridModel != null)
			{
				gridModel.GetAssetIds(addAsset);
			}
		}
		#endregion


		#region INIT
		/// <summary>
		/// Detaches the handler from any previous grid so that a replaced grid can no longer write
		/// into this model's state. Removal works because a new delegate with the same target and
		/// method compares equal.
		/// </summary>
		private void SetupGrid(IDictionary<string, object> placeablesConfig)
		{
			if (gridModel != null)
			{
				gridModel.ModelChanged -= new EventHandler(OnGridModelChanged);
				gridModel = null;
			}

			IDictionary<string, object> gridConfig = Data.Get<IDictionary<string, object>>(Config, GRID_KEY);
			IDictionary<string, object> gridState = Data.Opt<IDictionary<string, object>>(State, GRID_KEY);
			gridModel = new GridModel(gridConfig, gridState, placeablesConfig);
			gridModel.ModelChanged += new EventHandler(OnGridModelChanged);

			// Set cell flags
			foreach (CellModel cellModel in gridModel.CellModels.Values)
			{
				// Every cell of the fresh grid gets the default placeable flags, whatever the grid
				// state held.
				cellModel.Flags = GameStates.World.Cell.DefaultPlaceableFlags;
			}
		}

		/// <summary>
		/// Each guard returns silently and leaves the model unchanged. The new building id must be
		/// one of the def's building ids, and the def's config entry must exist.
		/// </summary>
		public void ChangePlaceableAndBuildingId(string newPlaceableId, string newBuildingId)
		{
			PlaceableDef placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(newBuildingId);
			if (placeableDef == null) 
				return;

			if (placeableDef.BuildingIds == null || !placeableDef.BuildingIds.Contains(newBuildingId))
				return;

			// Looked up under STATE_PATH in the global config. Its value equals CONFIG_PATH, so
			// this is the placeables config section.
			IDictionary<string, object> placeablesConfig = Data.Get<IDictionary<string, object>>(KittyDataManager.Config, STATE_PATH);
			if (placeablesConfig == null)	
				return;

			IDictionary<string, object> configData = Data.Get<IDictionary<string, object>>(placeablesConfig, placeableDef.Id);

			if (configData == null) 
				return;

			this.configData = configData;

			CacheGSData();

			// The grid is rebuilt from the new config's grid entry, but it still takes its grid
			// state from this model's state.
			SetupGrid(placeablesConfig);

			// Ids are set after CacheGSData, which reloads the old ids from state. The setters
			// then write the new ids into the cache and the state.
			PlaceableId = newPlaceableId;
			BuildingId = newBuildingId;
		}
		#endregion


		#region CONFIG DATA
		/// <summary>
		/// Goes through the property setters, so both the cache and the state dictionary are
		/// written.
		/// </summary>
		public void CreateStateData(int anchorCellIndex, PlaceableUtils.Orientation orientation)
		{
			AnchorCellIndex = anchorCellIndex;
			Orientation = orientation;
		}
		#endregion


		#region PROTECTED

		protected override void CacheGSData()
		{
			// Position, orientation, ids and instance data come from state. Size and asset ids
			// come from the type's config, so they change when the config is swapped.
			if (!TryGetStateProperty(ANCHOR_CELL_INDEX_KEY, out cachedAnchorCellIndex, true))
			{
				cachedAnchorCellIndex = -1;
			}

			if (!TryGetStateProperty(PLACEABLE_ID_KEY, out cachedPlaceableId, true))
			{
				cachedPlaceableId = Data.Get<string>(Config, ID_KEY);
			}

			if (!TryGetStateProperty(ORIENTATION_KEY, out cachedOrientation, true))
			{
				cachedOrientation = 0;
			}

			cachedWidth = Data.Get<int>(Config, PlaceableDef.WIDTH_KEY);
			cachedHeight = Data.Get<int>(Config, PlaceableDef.HEIGHT_KEY);
			cachedIconAssetId = Data.Get<string>(Config, PlaceableDef.ICON_ASSET_ID_KEY);
			cachedPlaceableTypeId = Data.Get<string>(Config, PlaceableDef.PLACEABLE_TYPE_ID_KEY);
			cachedAssetId = Data.Get<string>(Config, PlaceableDef.ASSET_ID_KEY);
			TryGetStateProperty(BUILDING_ID_KEY, out cachedBuildingId, true);

			TryGetStateProperty(Y_MESH_ROTATION_KEY, out cachedYMeshRotation, true);

			TryGetStateProperty(INSTANCE_DATA_KEY, out cachedInstanceData, true);

			cachedExtraData = Data.Opt<string>(Config, EXTRA_DATA_KEY);
		}
		#endregion


		#region PRIVATE
		private void OnGridModelChanged(object sender, EventArgs e)
		{
			// An empty grid state removes the key rather than storing an empty dictionary. The
			// change is then re-dispatched so listeners of this model see grid edits.
			if (!gridModel.State.Any())
			{
				Data.Del(State, GRID_KEY);
			}
			else
			{
				Data.Set(State, GRID_KEY, gridModel.State);
			}

			DispatchModelChanged();
		}
		
		int cachedAnchorCellIndex = -1;
		string cachedPlaceableId;
		int cachedOrientation;
		int cachedWidth;
		int cachedHeight;
		string cachedIconAssetId;
		string cachedPlaceableTypeId;
		string cachedAssetId;
		string cachedBuildingId;
		string definitionConfigPath;
		GridModel gridModel;
		GridModel parentGridModel;
		int cachedYMeshRotation;
		Dictionary<string, object> cachedInstanceData;
		#endregion

		/// <summary>
		/// The cast unboxes, so the stored type must match T exactly. For example, a stored long
		/// read as int throws InvalidCastException.
		/// </summary>
		public bool TryGetInstanceData<T>(string key, out T data)
		{
			if (cachedInstanceData != null && cachedInstanceData.ContainsKey(key))
			{
				data = (T)cachedInstanceData[key];
				return true;
			}
			else
			{
				data = default(T);
				return false;
			}
		}

		/// <summary>
		/// Creates the dictionary on first use and overwrites an existing key. The whole dictionary
		/// is then written back to state, with an emptiness test passed along.
		/// </summary>
		public void SetInstanceData<T>(string key, T data)
		{
			if (cachedInstanceData == null)
				cachedInstanceData = new Dictionary<string, object>();

			if (cachedInstanceData.ContainsKey(key))
			{
				cachedInstanceData[key] = data;
			}
			else
			{
				cachedInstanceData.Add(key, data);
			}

			SetStateProperty(INSTANCE_DATA_KEY, cachedInstanceData, x => !x.Any());
		}

		public bool HasGridModel
		{
			get
			{
				return gridModel != null;
			}
		}

		string cachedExtraData;
		/// <summary>
		/// Comes from the config, not the state, so it follows the current placeable type.
		/// </summary>
		public string ExtraData
		{
			get { return cachedExtraData; }
		}
    }
}
