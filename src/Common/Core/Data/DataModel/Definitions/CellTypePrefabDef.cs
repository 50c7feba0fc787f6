/*
 * Loads one cell type prefab's shop id, asset id and icon asset id from a config path that the
 * caller supplies, and caches them in the constructor. The owning cell type id is not read from
 * config; it is passed in and kept as given. A missing key only logs a warning, so the matching
 * property holds whatever TryGetConfigProperty wrote on failure.
 */
using gs.data;
using gs.log;

namespace Kitty.DataModel
{
	public class CellTypePrefabDef : BaseDefinition
	{

		private static Logger logger = gs.LoggerFactory.GetLogger<CellTypePrefabDef>();

		private const string SHOP_ID_KEY = "shopid";
		private const string ASSET_ID_KEY = "assetid";
		private const string ICON_ASSET_ID_KEY = "iconassetid";

		//The current cell type that this cell type prefab belongs to.
		private string cellTypeId;

		// Cached Values.
		private string cachedShopId;
		private string cachedAssetId;
		private string cachedIconAssetId;

		public CellTypePrefabDef(string configPath, string cellTypeId, string id) : base(id)
		{
			// Unlike CellTypeDef, the parent path comes from the caller: configPath a.b with id c
			// gives a.b.c.
			this.fullConfigPath = configPath + "." + id;
			this.cellTypeId = cellTypeId;

			CacheGSData();
		}

		protected override void CacheGSData()
		{
			// Cache the Shop Id
			if (!TryGetConfigProperty(SHOP_ID_KEY, out cachedShopId))
			{
				logger.Warn(string.Format("CellTypePrefab {0} has invalid Shop Id", id));
			}

			// Cache the Asset Id
			if(!TryGetConfigProperty(ASSET_ID_KEY, out cachedAssetId))
			{
				logger.Warn(string.Format("CellTypePrefab {0} has invalid Asset Id", id));
			}

			// Cache the Icon Asset Id
			if (!TryGetConfigProperty(ICON_ASSET_ID_KEY, out cachedIconAssetId))
			{
				logger.Warn(string.Format("CellTypePrefab {0} has invalid Icon Asset Id", id));
			}
		}

		public string CellTypeId{ get { return cellTypeId; } }
		public string ShopId{ get { return cachedShopId; } }
		public string AssetId{ get { return cachedAssetId; } }
		public string IconAssetId{ get { return cachedIconAssetId; } }
	}
}
