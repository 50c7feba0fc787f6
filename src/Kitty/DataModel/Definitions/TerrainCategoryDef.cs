/*
 * Reads one terrain category from terraincategories.<id>, caching its display name id and display
 * index, and gives a comparison for ordering categories by that index.
 */
using gs;
using gs.log;

namespace Kitty.DataModel
{
	/// <summary>
	/// Definition for terrain
	/// </summary>
	public class TerrainCategoryDef : BaseDefinition
	{
		public const string CONFIG_PATH = "terraincategories";

		public const string DISPLAY_NAME_ID_KEY = "displaynameid";
		public const string DISPLAY_INDEX_KEY = "displayindex";

		private static Logger logger = LoggerFactory.GetLogger<TerrainCategoryDef>();

		private string	cachedDisplayNameId;
		private int		cachedDisplayIndex;

		public TerrainCategoryDef(string id) : base(id)
		{
			this.fullConfigPath = CONFIG_PATH + '.' + id;

			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			// A missing display name id is logged as an error but does not stop construction.
			if (!TryGetConfigProperty(DISPLAY_NAME_ID_KEY, out cachedDisplayNameId))
			{
				logger.Error("Item {0} has invalid display name id.", id);
			}

			TryGetConfigProperty(DISPLAY_INDEX_KEY, out cachedDisplayIndex);
		}

		public string DisplayNameId
		{
			get { return cachedDisplayNameId; }
		}

		public int DisplayIndex
		{
			get { return cachedDisplayIndex; }
		}

		/// <summary>
		/// Orders ascending by DisplayIndex and returns 0 for equal indexes, so ties keep no
		/// guaranteed order under List.Sort.
		/// </summary>
		public static int DisplaySort(TerrainCategoryDef a, TerrainCategoryDef b)
		{
			return (a.DisplayIndex < b.DisplayIndex) ? -1 : (a.DisplayIndex == b.DisplayIndex) ? 0 : 1;
		}
	}
}
