/*
 * Reads one terrain item from terrain.<id> and caches its category, display name id, coin and gem
 * costs, required account level and display index behind read-only properties. DisplaySort orders
 * items by display index. The constructor sets fullConfigPath before CacheGSData, which reads
 * every value under that path.
 */
using gs;
using gs.log;

namespace Kitty.DataModel
{
	/// <summary>
	/// Definition for terrain
	/// </summary>
	public class TerrainItemDef : BaseDefinition
	{
		public const string CONFIG_PATH = "terrain";

		public const string CATEGORY_KEY = "category";
		public const string COIN_COST_KEY = "coincost";
		public const string GEM_COST_KEY = "gemcost";
		public const string ACCOUNT_LEVEL_REQUIRED_KEY = "accountlevelrequired";
		public const string DISPLAY_INDEX_KEY = "displayindex";
		private const string DISPLAY_NAME_ID_KEY = "displaynameid";

		private static Logger logger = LoggerFactory.GetLogger<TerrainItemDef>();

		private string	cachedCategory;
		private string cachedDisplayNameId;
		private int		cachedCoinCost;
		private int		cachedGemCost;
		private int		cachedAccountLevelRequired;
		private int		cachedDisplayIndex;

		public TerrainItemDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + '.' + id;

			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			// Only a missing category is logged as an error. A missing display name or display
			// index only warns, and missing costs or level are not logged.
			if (!TryGetConfigProperty(CATEGORY_KEY, out cachedCategory))
			{
				logger.Error("Item {0} has invalid category.", id);
			}

			if (!TryGetConfigProperty(DISPLAY_NAME_ID_KEY, out cachedDisplayNameId))
			{
				logger.Warn($"CellTypePrefab {id} has invalid Display Name Id");
			}
			
			TryGetConfigProperty(COIN_COST_KEY, out cachedCoinCost);
			TryGetConfigProperty(GEM_COST_KEY, out cachedGemCost);
			TryGetConfigProperty(ACCOUNT_LEVEL_REQUIRED_KEY, out cachedAccountLevelRequired);

			if (!TryGetConfigProperty(DISPLAY_INDEX_KEY, out cachedDisplayIndex))
			{
				logger.Warn("Item {0} has invalid display index.", id);
			}
		}

		public string Category
		{
			get { return cachedCategory; }
		}

		public string DisplayNameId
		{
			get { return cachedDisplayNameId; }
		}

		public int CoinCost
		{
			get { return cachedCoinCost; }
		}

		public int GemCost
		{
			get { return cachedGemCost; }
		}

		public int AccountLevelRequired
		{
			get { return cachedAccountLevelRequired; }
		}

		public int DisplayIndex
		{
			get { return cachedDisplayIndex; }
		}

		/// <summary>
		/// Sorts ascending by DisplayIndex: indexes 2 and 5 give -1, so the item at 2 sorts first,
		/// and equal indexes give 0.
		/// </summary>
		public static int DisplaySort(TerrainItemDef a, TerrainItemDef b)
		{
			return (a.DisplayIndex < b.DisplayIndex) ? -1 : (a.DisplayIndex == b.DisplayIndex) ? 0 : 1;
		}
	}
}
