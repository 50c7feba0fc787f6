/*
 * Extends BaseQuestDef with a sub-quest's text ids, toaster settings, quest type, completion and
 * search flags, and badge id. CacheGSData first runs the base caching, then reads each value from
 * config. Title, summary, auto-show toaster, quest type, consume-completion-items and
 * search-and-find are required and log an error when absent. Start toaster string, extra string,
 * hard quest and badge id are optional, with defaults. The properties only return the cached
 * fields.
 */
using gs;
using gs.data;
using Core;
using log = gs.log;

namespace Kitty.DataModel
{
    public class SubQuestDef : BaseQuestDef
    {
        public const string ID_KEY = "id";

        public const string TITLE_ID_KEY = "titleid";

        public const string SUMMARY_ID_KEY = "summaryid";

        public const string START_TOASTER_STRING_ID_KEY = "starttoasterstringid";

        public const string AUTO_SHOW_START_TOASTER_KEY = "autoshowstarttoaster";

        public const string EXTRA_STRING_ID_KEY = "extrastringid";

        public const string QUEST_TYPE_KEY = "questtype";

        public const string CONSUME_COMPLETION_ITEMS_KEY = "consumecompletionitems";

        public const string SEARCH_AND_FIND_KEY = "searchandfind";

        public const string HARD_QUEST_KEY = "hardquest";

        public const string BADGE_ID_KEY = "badgeid";

        /// <summary>
        /// String values that QuestType can be compared against; this class stores QuestType as
        /// read and does not check it against these.
        /// </summary>
        public static class QuestTypes
        {
            public const string ITEM_TURN_IN = "itemturnin";

            public const string ACTION = "action";
        }

        private static log.Logger logger = LoggerFactory.GetLogger<SubQuestDef>();

        private string cachedTitleId;

        private string cachedSummaryId;

        private string cachedStartToasterStringId;

        private bool cachedAutoShowStartToaster;

        private string cachedExtraStringId;

        private string cachedQuestType;

        private bool cachedConsumeCompletionItems;

        private bool cachedSearchAndFind;

        private bool cachedHardQuest;

        private string cachedBadgeId;
        

        /// <summary>
        /// Only forwards the id to BaseQuestDef; this constructor sets no config path and does not
        /// call CacheGSData.
        /// </summary>
        public SubQuestDef(string id)
            : base(id)
        {
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
            
            string titleId;
            if (this.TryGetConfigProperty(TITLE_ID_KEY, out titleId))
            {
                this.cachedTitleId = titleId;
            }
            else
            {
                // On failure the field stays null and loading continues. Every required key below
                // follows the same pattern, with bools staying false.
                logger.Error("Item {0} has invalid title id.", this.id);
            }

            string summaryId;
            if (this.TryGetConfigProperty(SUMMARY_ID_KEY, out summaryId))
            {
                this.cachedSummaryId = summaryId;
            }
            else
            {
                logger.Error("Item {0} has invalid summary id.", this.id);
            }

            // Optional: a missing key gives an empty string, not null, so callers test with
            // string.IsNullOrEmpty or a length check.
            this.cachedStartToasterStringId = this.Config.Opt(START_TOASTER_STRING_ID_KEY, string.Empty);
            
            bool autoShowStartToaster;
            if (this.TryGetConfigProperty(AUTO_SHOW_START_TOASTER_KEY, out autoShowStartToaster))
            {
                this.cachedAutoShowStartToaster= autoShowStartToaster;
            }
            else
            {
                // A missing flag leaves AutoShowStartToaster false after the error is logged.
                logger.Error("Item {0} has invalid auto show start toaster.", this.id);
            }

            // Same empty-string default as the start toaster string.
            this.cachedExtraStringId = this.Config.Opt(EXTRA_STRING_ID_KEY, string.Empty);

            string questType;
            if (this.TryGetConfigProperty(QUEST_TYPE_KEY, out questType))
            {
                this.cachedQuestType = questType;
            }
            else
            {
                // A missing type leaves QuestType null, which matches neither QuestTypes constant.
                logger.Error("Item {0} has invalid quest type.", this.id);
            }

            bool consumeCompletionItems;
            if (this.TryGetConfigProperty(CONSUME_COMPLETION_ITEMS_KEY, out consumeCompletionItems))
            {
                this.cachedConsumeCompletionItems = consumeCompletionItems;
            }
            else
            {
                logger.Error("Item {0} has invalid consume completion items.", this.id);
            }

            bool searchAndFind;
            if (this.TryGetConfigProperty(SEARCH_AND_FIND_KEY, out searchAndFind))
            {
                this.cachedSearchAndFind = searchAndFind;
            }
            else
            {
                logger.Error("Item {0} has invalid search and find.", this.id);
            }
            
            // Optional with default false and no error log, so only sub-quests that set hardquest
            // are marked hard.
            this.cachedHardQuest = this.Config.Opt(HARD_QUEST_KEY, false);

            // Optional; unlike the other optional string ids, a missing badge id gives null rather
            // than an empty string.
            this.cachedBadgeId= this.Config.Opt<string>(BADGE_ID_KEY, null);
        }

        public string TitleId
        {
            get
            {
                return this.cachedTitleId;
            }
        }

        public string SummaryId
        {
            get
            {
                return this.cachedSummaryId;
            }
        }

        public string StartToasterStringId
        {
            get
            {
                return this.cachedStartToasterStringId;
            }
        }

        public bool AutoShowStartToaster
        {
            get
            {
                return this.cachedAutoShowStartToaster;
            }
        }

        public string ExtraStringId
        {
            get
            {
                return this.cachedExtraStringId;
            }
        }

        public string QuestType
        {
            get
            {
                return this.cachedQuestType;
            }
        }
        
        public bool ConsumeCompletionItems
        {
            get
            {
                return this.cachedConsumeCompletionItems;
            }
        }

        public bool SearchAndFind
        {
            get
            {
                return this.cachedSearchAndFind;
            }
        }

        public bool HardQuest
        {
            get
            {
                return this.cachedHardQuest;
            }
        }

        public string BadgeId
        {
            get
            {
                return this.cachedBadgeId;
            }
        }
    }
}
