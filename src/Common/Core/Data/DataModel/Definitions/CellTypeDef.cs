/*
 * Loads one cell type from the world.celltypes config branch and caches its walk penalty,
 * placeable type ids and a table of string settings for each prefab. All of this happens in the
 * constructor through CacheGSData. After that nothing is read again: the getters return the cached
 * values, and the two asset lookups read only the nested prefab table built during caching. A
 * missing or malformed entry is logged as a warning and construction goes on, so a definition can
 * exist with partial data.
 */
using System.Collections.Generic;
using gs.data;
using gs.log;

namespace Kitty.DataModel
{
	public class CellTypeDef : BaseDefinition
	{

		private static Logger logger = gs.LoggerFactory.GetLogger<CellTypeDef>();

		public const string CONFIG_PATH = "world.celltypes";
		public const string ALL_CELLTYPE_ID = "";
		public const string DEFAULT_CELLTYPE_ID = "";

		private const string WALK_PENALTY_KEY = "walkpenalty";
		private const string PLACEABLE_TYPES_KEY = "placeabletypes";
		private const string CELL_TYPE_PREFABS_KEY = "celltypeprefabs";
		private const string ASSET_ID_KEY = "assetid";
		private const string ICON_ASSET_ID_KEY = "iconassetid";

		// Cached Values.
		private uint cachedWalkPenalty;
		/// <summary>
		/// Raw list from the placeabletypes key; its elements stay typed as object, so callers must
		/// convert them.
		/// </summary>
		private List<object> cachedPlaceableTypeIds;

		/// <summary>
		/// The outer key is the cell type prefab id; the inner map holds that prefab's settings,
		/// such as assetid and iconassetid, with every value turned into its string form.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> cachedCellTypePrefabsMap = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>
		/// Every key of the celltypeprefabs map, in enumeration order, including keys whose value
		/// was not a dictionary and so have no entry in cachedCellTypePrefabsMap.
		/// </summary>
		private List<string> cachedCellTypePrefabIds = new List<string>();

		public CellTypeDef(string id) : base(id)
		{
			// For id grass this builds world.celltypes.grass; it is set before CacheGSData runs so
			// that the lookups there use this definition's path.
			this.fullConfigPath = CONFIG_PATH + "." + id;

			CacheGSData();
		}

		/// <summary>
		/// Reads three keys in turn; each failure logs a warning naming this cell type's id, and
		/// the next read still runs.
		/// </summary>
		protected override void CacheGSData()
		{
			// Cache the Walk Penalty.
			if (!TryGetConfigProperty(WALK_PENALTY_KEY, out cachedWalkPenalty))
			{
				logger.Warn(string.Format("CellType {0} has invalid walk penalty.", id));
			}

			// Cache the CellType Prefab Map
			Dictionary<string, object> cellTypePrefabMap;
			// A failed read is logged, but only the null check below decides whether any prefab
			// data is used.
			if (!TryGetConfigProperty(CELL_TYPE_PREFABS_KEY, out cellTypePrefabMap))
			{
				logger.Warn(string.Format("CellType {0} has invalid cell type prefab Map.", id));
			}

			if (cellTypePrefabMap != null)
			{
				foreach(var cellTypePrefabId in cellTypePrefabMap.Keys)
				{
					cachedCellTypePrefabIds.Add(cellTypePrefabId);

					// Only dictionary values are kept; any other value leaves the id in the id
					// list but out of the map, so both asset lookups return null for it.
					var prefabData = cellTypePrefabMap[cellTypePrefabId] as Dictionary<string, object>;
					if (prefabData != null)
					{
						var prefabStrings = new Dictionary<string, string>();
						foreach (var pair in prefabData)
						{
							// Values are stored through ToString, so a number 3 becomes "3"; a
							// null value stays null rather than becoming a string.
							prefabStrings[pair.Key] = pair.Value != null ? pair.Value.ToString() : null;
						}
						cachedCellTypePrefabsMap[cellTypePrefabId] = prefabStrings;
					}
				}
			}

			// Cache the Placeable Type Ids
			if(!TryGetConfigProperty(PLACEABLE_TYPES_KEY, out cachedPlaceableTypeIds))
			{
				logger.Warn(string.Format("CellType {0} has invalid Placeable Type Ids", id));
			}				
		}

		public string GetCellTypePrefabAssetId(string cellTypePrefabId)
		{
			// An unknown prefab id returns null without logging, while a known id that lacks
			// assetid logs an error first; a null argument makes ContainsKey throw
			// ArgumentNullException.
			if (!cachedCellTypePrefabsMap.ContainsKey(cellTypePrefabId))
				return null;

			if (!cachedCellTypePrefabsMap[cellTypePrefabId].ContainsKey(ASSET_ID_KEY))
			{
				logger.Error ("Missing cell type prefab asset id for cell type prefab id: " + cellTypePrefabId);
				return null;
			}

			return cachedCellTypePrefabsMap [cellTypePrefabId][ASSET_ID_KEY];
		}

		public string GetCellTypeIconAssetId(string cellTypePrefabId)
		{
			// Same two-step lookup as GetCellTypePrefabAssetId, reading iconassetid from the same
			// per-prefab map.
			if (!cachedCellTypePrefabsMap.ContainsKey(cellTypePrefabId))
				return null;

			if (!cachedCellTypePrefabsMap[cellTypePrefabId].ContainsKey(ICON_ASSET_ID_KEY))
			{
				logger.Error ("Missing cell type icon asset id for cell type prefab id: " + cellTypePrefabId);
				return null;
			}

			return cachedCellTypePrefabsMap [cellTypePrefabId][ICON_ASSET_ID_KEY];
		}

		public List<object> PlaceableTypeIds{ get { return cachedPlaceableTypeIds; } }
		public List<string> CellTypePrefabIds{ get{ return cachedCellTypePrefabIds; } }
		public uint WalkPenalty{ get { return cachedWalkPenalty; } }

	}
}
