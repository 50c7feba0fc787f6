using gs;
using gs.data;
using Kitty.Managers;

#pragma warning disable 1591
namespace Kitty.DataModel
{
    /// <summary>
    /// Definition of a static land grant.
    /// </summary>
    public class LandGrantDef : ItemDef
    {
        #region Config
        /// <summary>
        /// The path to look for config data at
        /// </summary>
        public const string CONFIG_PATH = "landgrants";
        /// <summary>
        /// The key path to unlocked Quest Key.
        /// </summary>
        public const string UNLOCK_QUEST_ID_KEY = "unlockquestid";
        #endregion
        #region Cached Data
        private string cachedUnlockedQuestId;
        #endregion

        /// <summary>
        /// Constructor intended for JSON serialization/deserialization.
        /// </summary>
        public LandGrantDef(string id)
            : base(id)
        {
            // The path is "landgrants.<id>".
            fullConfigPath = CONFIG_PATH + '.' + id;
            CacheGSData();
        }

        ///<inheritdoc/>
        protected override void CacheGSData()
        {
            // Base item fields are cached before the unlock quest id. A failed read here is not
            // logged.
            base.CacheGSData();
            TryGetConfigProperty(UNLOCK_QUEST_ID_KEY, out cachedUnlockedQuestId, true);
        }

        /// <summary>
        /// Unlocked Quest Id.
        /// </summary>
        public string UnlockedQuestId
        {
            get
            {
                return cachedUnlockedQuestId;
            }
        }
    }
}
