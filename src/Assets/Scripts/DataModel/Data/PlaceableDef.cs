/*
 * Reads one placeable's static settings from the config at "world.placeables.<id>" once, at
 * construction, and serves them through read-only accessors. Missing asset, icon, type, width or
 * height values are logged as warnings. Missing building type and building ids are not logged.
 */
using gs;
using gs.log;
using System.Collections.Generic;
using UnityEngine;
using Kitty.Utils;

namespace Kitty.DataModel
{
	[System.Serializable]
	public class PlaceableDef : BaseDefinition
	{
		#region CONSTANTS
		// CONFIG PATH WITHIN GAMESPARKS
		public const string CONFIG_PATH = "world.placeables";
		/// <summary>
		/// Config keys below are read in CacheGSData. PlaceableModel also reads the size and asset
		/// keys directly from its own config.
		/// </summary>
		public const string ASSET_ID_KEY = "assetid";
		public const string ID_KEY = "id";
		public const string ICON_ASSET_ID_KEY = "iconassetid";
		public const string BUILDING_TYPE_KEY = "buildingtype";
		public const string BUILDING_IDS_KEY = "buildingids";
		public const string PLACEABLE_TYPE_ID_KEY = "placeabletypeid";
		public const string WIDTH_KEY = "width";
		public const string HEIGHT_KEY = "height";
		#endregion


		#region PROPERTIES
		static gs.log.Logger logger = LoggerFactory.GetLogger<PlaceableDef>();
		#endregion


		#region ACCESSORS
		public int Width { get { return cachedWidth; } }
		public int Height { get { return cachedHeight; } }
		public string PlaceableTypeId { get { return cachedPlaceableTypeId; } }
		public string IconAssetId { get { return cachedIconAssetId; } }
		public string AssetId { get { return cachedAssetId; } }
		public string BuildingType { get { return cachedBuildingType; } }
		/// <summary>
		/// Returns the cached list itself, so changes made by callers are visible to every user of
		/// this def.
		/// </summary>
		public List<string> BuildingIds
		{
			get
			{
				return cachedBuildingIds;
			}
		}
		#endregion


		#region CONSTRUCTION
		public PlaceableDef(string id) : base(id)
		{
			// For example, id "barn" gives the path "world.placeables.barn". The path has to be
			// set before CacheGSData, which reads properties relative to it.
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}
		#endregion


		#region PROTECTED
		protected override void CacheGSData()
		{
			// AssetId
			if (!TryGetConfigProperty(ASSET_ID_KEY, out cachedAssetId, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Asset Id.", id));
			}

			// Icon AssetId
			if (!TryGetConfigProperty(ICON_ASSET_ID_KEY, out cachedIconAssetId, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Icon Asset Id.", id));
			}

			// Placeable Type Id
			if (!TryGetConfigProperty(PLACEABLE_TYPE_ID_KEY, out cachedPlaceableTypeId, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Placeable Type Id.", id));
			}

			// Width
			if (!TryGetConfigProperty(WIDTH_KEY, out cachedWidth, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Width.", id));
			}

			// Height
			if (!TryGetConfigProperty(HEIGHT_KEY, out cachedHeight, true))
			{
				logger.Warn(string.Format("Placeable {0} has invalid Height.", id));
			}

			// Building type is optional, so a failed read is not logged.
			TryGetConfigProperty(BUILDING_TYPE_KEY, out cachedBuildingType, true);

			List<object> buildingIds;
			// Each entry is cast to string, so a non-string value in the config list throws
			// InvalidCastException. The entries are appended to the list, which is empty here
			// because CacheGSData runs once from the constructor.
			if (TryGetConfigProperty(BUILDING_IDS_KEY, out buildingIds, true))
			{
				for (int i = 0; i < buildingIds.Count; ++i)
				{
					cachedBuildingIds.Add((string)buildingIds[i]);
				}
			}
		}
		#endregion


		#region PRIVATE

		int cachedWidth;
		int cachedHeight;
		string cachedPlaceableTypeId;
		string cachedIconAssetId;
		string cachedAssetId;
		string cachedBuildingType;
		/// <summary>
		/// Initialised at declaration so BuildingIds is never null, even when the config has no
		/// building ids.
		/// </summary>
		List<string> cachedBuildingIds = new List<string>();

		#endregion
	}
}
