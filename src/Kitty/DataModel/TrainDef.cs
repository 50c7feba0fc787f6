/*
 * Reads a train's unlock level and unlock quest id from its config node at construction and serves
 * the cached values through read-only properties.
 */
namespace Kitty.DataModel
{
    /// <summary>A train of the train station, config "trains.&lt;id&gt;": the level and quest that unlock it.</summary>
    public class TrainDef : BaseDefinition
    {
        public const string CONFIG_PATH = "trains";
        public const string UNLOCK_LEVEL_KEY = "unlocklevel";
        public const string UNLOCK_QUEST_ID_KEY = "unlockquestid";

        private int cachedUnlockLevel;
        private string cachedUnlockQuestId;

        public TrainDef(string id) : base(id)
        {
            // Set before CacheGSData runs, so that the reads there use this train's config path.
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        /// <summary>
        /// The base caches its own data first, then the train's two unlock values are read.
        /// </summary>
        protected override void CacheGSData()
        {
            base.CacheGSData();
            TryGetConfigProperty(UNLOCK_LEVEL_KEY, out cachedUnlockLevel, true);
            TryGetConfigProperty(UNLOCK_QUEST_ID_KEY, out cachedUnlockQuestId, true);
        }

        public int UnlockLevel
        {
            get { return cachedUnlockLevel; }
        }

        public string UnlockQuestId
        {
            get { return cachedUnlockQuestId; }
        }
    }
}
