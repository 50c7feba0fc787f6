/*
 * Loads one reward entry from "__gs.rewards.<id>" and keeps its loot id, read after the base class
 * has run its own caching.
 */
using gs;
using log = gs.log;

namespace Kitty.DataModel
{
    public class QuestRewardsDef : BaseDefinition
    {
        public const string CONFIG_PATH = "__gs.rewards";

        public const string ID_KEY = "id";

        public const string LOOT_ID_KEY = "lootid";

        private static log.Logger logger = LoggerFactory.GetLogger<QuestRewardsDef>();

        private string cachedLootId;

        public QuestRewardsDef(string id)
            : base(id)
        {
            this.fullConfigPath = QuestRewardsDef.CONFIG_PATH + "." + id;
            this.CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            string lootId;
            // If lootid is missing only an error is logged and LootId stays null; the object is
            // still returned to the caller.
            if (this.TryGetConfigProperty(LOOT_ID_KEY, out lootId))
            {
                this.cachedLootId = lootId;
            }
            else
            {
                logger.Error("Item {0} has invalid loot id.", this.id);
            }
        }

        public string LootId
        {
            get
            {
                return this.cachedLootId;
            }
        }
    }
}
