using System.Collections.Generic;
using gs;
using gs.data;
using Core;

namespace Kitty.DataModel
{
    /// <summary>
    /// Defines quests marked as "epic".
    /// </summary>
    public class EpicQuestDef : BaseQuestDef
    {
        #region Config

        /// <summary>
        /// The first two keys are required and log an error when they fail to read. forceexecute
        /// falls back to true. The override id falls back to an empty string.
        /// </summary>
        public const string CTA_STRING_ID_KEY = "ctastringid"; 
        public const string UNLOCKED_TOOLTIP_STRING_ID_KEY = "unlockedtooltipstringid";
        public const string QUEST_CHAINS_KEY = "questchains";
        public const string QUEST_CHAIN_KEY = "questchain";
        public const string FORCE_EXECUTE_KEY = "forceexecute";
        public const string QUEST_COMPLETE_OVERRIDE_ID_KEY = "questcompleteoverrideid";

        #endregion

        #region Cached Data
        private string                  cachedCTAStringId;
        private string                  cachedUnlockedTooltipStringId;
        private bool                    cachedForceExecute;
        private string                  cachedQuestCompleteOverrideId;

        /// <summary>
        /// Links in a doubly linked chain of epic quests. The Prev and Next setters change one side
        /// only, so keep both sides consistent by going through InsertNodeAfter and
        /// InsertNodeBefore.
        /// </summary>
        private EpicQuestDef           next;
        private EpicQuestDef           prev;
        private List<SubQuestChainDef> questChainList = new List<SubQuestChainDef>();
        #endregion

        private static gs.log.Logger logger = LoggerFactory.GetLogger<EpicQuestDef>();

        /// <summary>
        /// Constructor intended for JSON serialization/deserialization.
        /// </summary>
        public EpicQuestDef(string id) : base(id){}

        // cache data from config
        protected override void CacheGSData()
        {
            // Base quest fields are cached first. The epic-specific keys below are then read from
            // the same Config.
            base.CacheGSData();

            // extract "special" fields

            //get the cta string id.
            if (!TryGetConfigProperty(CTA_STRING_ID_KEY, out cachedCTAStringId, true))
                logger.Error("Item {0} has invalid cta string id.", id);

            //get the unlocked tool tip string id.
            if (!TryGetConfigProperty(UNLOCKED_TOOLTIP_STRING_ID_KEY, out cachedUnlockedTooltipStringId, true))
                logger.Error("Item {0} has invalid unlocked tooltip string id.", id);

            // A missing or unreadable forceexecute counts as true. The string ids above only log
            // on failure.
            if (!TryGetConfigProperty(FORCE_EXECUTE_KEY, out cachedForceExecute, true))
                cachedForceExecute = true;

            // An absent override id becomes an empty string rather than null, so test it with
            // string.IsNullOrEmpty.
            cachedQuestCompleteOverrideId = Data.Opt<string>(Config, QUEST_COMPLETE_OVERRIDE_ID_KEY, string.Empty);

            // Cache sub quest chains
            Dictionary<string, object> questChains = Data.Opt<Dictionary<string, object>>(Config, QUEST_CHAINS_KEY, null);
            // Without a questchains block the list stays empty; it is never null.
            if (questChains != null)
            {
                // Each key becomes a sub chain id. Entries for which Opt returns null are skipped
                // without logging.
                foreach(KeyValuePair<string, object> item  in questChains)
                {
                    var subQuestDataDictionary = Data.Opt<Dictionary<string, object>>(questChains, item.Key, null);
                    if(subQuestDataDictionary != null)
                    {
                        SubQuestChainDef subQuestChain = new SubQuestChainDef(item.Key, subQuestDataDictionary);
                        questChainList.Add(subQuestChain);
                    }
                }
            }
        }

        /// <summary>
        /// Linked List Operation:
        ///  Inserts the passed in node after this node.
        /// </summary>
        /// <param name="nodeToInsert"></param>		
        public void InsertNodeAfter(EpicQuestDef nodeToInsert)
        {
            // Detach if currently in a chain
            if (nodeToInsert.Prev != null)
            {
                // Join the node's old neighbours so its former chain stays linked once it is
                // moved.
                nodeToInsert.Prev.Next = nodeToInsert.Next;
            }

            if (nodeToInsert.Next != null)
            {
                nodeToInsert.next.prev = nodeToInsert.Prev;
            }

            // Insert after this node
            nodeToInsert.Prev = this;
            // This must read the old Next before the next line overwrites it, or the rest of the
            // chain after this node is lost.
            nodeToInsert.Next = Next;
            Next = nodeToInsert;

            // Back-link the old successor so the chain stays doubly linked. This is skipped when
            // this node was the tail.
            if (nodeToInsert.Next != null)
            {
                nodeToInsert.next.prev = nodeToInsert;
            }
        }

        /// <summary>
        /// Linked List Operation:
        /// Inserts the passed in node before this node.
        /// </summary>
        /// <param name="nodeToInsert"></param>
        public void InsertNodeBefore(EpicQuestDef nodeToInsert)
        {

            // Detach if currently in a chain
            if (nodeToInsert.Prev != null)
            {
                // Join the node's old neighbours so its former chain stays linked once it is
                // moved.
                nodeToInsert.Prev.Next = nodeToInsert.Next;
            }

            if (nodeToInsert.Next != null)
            {
                nodeToInsert.next.prev = nodeToInsert.Prev;
            }

            // Insert before this node
            nodeToInsert.Next = this;
            // This must read the old Prev before the next line overwrites it, or the part of the
            // chain before this node is lost.
            nodeToInsert.Prev = Prev;
            Prev = nodeToInsert;

            // Forward-link the old predecessor. This is skipped when this node was the head.
            if (nodeToInsert.Prev != null)
            {
                nodeToInsert.prev.next = nodeToInsert;
            }
        }

        /// <summary>
        /// Gets the CTA String ID
        /// </summary>
        public string CTAStringId
        {
            get
            {
                return cachedCTAStringId;
            }
        }

        /// <summary>
        /// Get unlockedTooltip string ID
        /// </summary>
        public string UnlockedTooltipStringId
        {
            get
            {
                return cachedUnlockedTooltipStringId;
            }
        }

        /// <summary>
        /// Get force execute to execute reward data and server code regardless
        /// </summary>
        public bool ForceExecute
        {
            get
            {
                return cachedForceExecute;
            }
        }

        /// <summary>
        /// Get quest complete override id. Used for EPIC Quest special conditions.
        /// </summary>
        public string QuestCompleteOverrideId
        {
            get
            {
                return cachedQuestCompleteOverrideId;
            }
        }
        
        /// <summary>
        /// Returns the live list, so a caller's changes alter this def's cached chains.
        /// </summary>
        public List<SubQuestChainDef> SubQuestChainList
        {
            get
            {
                return questChainList;
            }
        }

        /// <summary>
        /// Linked List Operation:
        ///  Get the node pointed to by prev
        /// </summary>
        public EpicQuestDef Prev
        {
            get
            {
                return prev;
            }
            set
            {
                prev = value;
            }
        }

        /// <summary>
        /// Linked List Operation:
        /// Get the node pointed to by next
        /// </summary>
        public EpicQuestDef Next
        {
            get
            {
                return next;
            }
            set
            {
                next = value;
            }
        }

        //
        // public def class.
        //
        public class SubQuestChainDef
        {
            public const string QUEST_CHAIN_START_ID = "questchainstartid";
            public const string QUEST_CHAIN_END_ID = "questchainendid";
            private string id;
            private string cachedQuestChainStartId;
            private string cachedQuestChainEndId;
            private Dictionary<string, object> config;

            /// <summary>
            /// Values are cached on construction. A missing start or end id becomes an empty
            /// string, not null.
            /// </summary>
            public SubQuestChainDef(string id, Dictionary<string, object> config)
            {
                this.id = id;
                this.config = config;
                CacheGSData();
            }

            private void CacheGSData()
            {
                cachedQuestChainStartId = Data.Opt<string>(config, QUEST_CHAIN_START_ID, string.Empty);
                cachedQuestChainEndId = Data.Opt<string>(config, QUEST_CHAIN_END_ID, string.Empty);
            }

            public string Id
            {
                get
                {
                    return id;
                }
            }
            /// <summary>
            /// Starting point of a Quest Chain that would be in-between the startIndex and endIndex.
            /// </summary>
            public string QuestChainStartId
            {
                get
                {
                    return cachedQuestChainStartId;
                }
            }

            /// <summary>
            /// Ending point of a Quest Chain that would be in-between the startIndex and endIndex.
            /// </summary>
            public string QuestChainEndId
            {
                get
                {
                    return cachedQuestChainEndId;
                }
            }
        }
    }
}
