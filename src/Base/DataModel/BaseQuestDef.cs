/*
 * Reads one quest's definition from the config tree under "__gs.quests.<id>" and exposes it as
 * typed values cached once at construction. The constructor sets fullConfigPath and then calls
 * CacheGSData. CacheGSData reads the base fields, then icon, priority, the unlock block, the
 * completion and reward maps, the activate method and the flags. The properties only return those
 * cached values. The nested CompletionReqDef, RewardDef and UnlockReqDef each wrap one
 * sub-dictionary and cache its fields in their own constructors; UnlockReqDef also parses its eval
 * text for prerequisite quest ids and a minimum level. An invalid icon, priority, activate method
 * or visible flag is logged as an error, and visible then falls back to true.
 */
using gs;
using gs.data;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Kitty.DataModel
{
    public abstract class BaseQuestDef : BaseDefinition
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<BaseQuestDef>();

        /// <summary>
        /// Same prefix the constructor uses when it builds fullConfigPath.
        /// </summary>
        public const string CONFIG_PATH = "__gs.quests";

        // gs.quests.{quest id}.unlock
        public const string UNLOCK_KEY = "unlock";
        // gs.quests.{quest id}.completion
        public const string COMPLETION_KEY = "completion";
        // gs.quests.{quest id}.completion.requirement
        public const string COMPLETION_REQUIREMENT_BASE_KEY = COMPLETION_KEY + ".requirement";
        // gs.quests.{quest id}.rewards
        public const string REWARDS_KEY = "rewards";

        // gs.quests.{quest id}.questmodeltype
        public const string QUEST_MODEL_TYPE_KEY = "questmodeltype";
        // gs.quests.{quest id}.questiconid
        public const string QUEST_ICON_ID_KEY = "questiconid";
        // gs.quests.{quest id}.priority
        private const string PRIORITY_KEY = "priority";
        // gs.quests.{quest id}.overridequesttype
        public const string OVERRIDE_QUEST_TYPE = "overridequesttype";

        // gs.quests.{quest id}.visible
        public const string VISIBLE_KEY = "visible";
        // gs.quests.{quest id}.manualcomplete
        public const string MANUAL_COMPLETE_KEY = "manualcomplete";

        /// <summary>
        /// Key for the activate method string cached in CacheGSData; QuestActivateMethod names the
        /// two values "pull" and "push".
        /// </summary>
        public const string ACTIVATE_METHOD_KEY = "activatemethod";

        // gs.quests.{quest id}.finalquestchainquest
        public const string FINAL_QUEST_CHAIN_QUEST_KEY = "finalquestchainquest";

        /// <summary>
        /// One entry of a quest's completion map. Id is the entry's key in that map, and every
        /// field is read once in the constructor, so later edits to the dictionary are not seen
        /// through these properties.
        /// </summary>
        public class CompletionReqDef
        {
            public const string EVAL_KEY = "eval";
            public const string TARGET_KEY = "target";
            public const string LABEL_KEY = "label";
            public const string ITEM_ID_KEY = "itemid";
            public const string REQ_ID_KEY = "completionreqid";
            public const string ICON_OVERRIDE_ID_KEY = "iconoverrideid";

            private string id;
            private string cachedEval;
            private int cachedTarget;
            private string cachedLabel;
            private string cachedItemId;
            private string cachedRequirementId;
            private string cachedIconOverrideId;

            private Dictionary<string, object> config;

            public CompletionReqDef(string id, Dictionary<string, object> config)
            {
                this.id = id;
                this.config = config;
                CacheGSData();
            }

            private void CacheGSData()
            {
                cachedEval = Data.Opt<string>(config, EVAL_KEY);
                cachedTarget = Data.Opt<int>(config, TARGET_KEY);
                cachedLabel = Data.Opt<string>(config, LABEL_KEY);
                cachedItemId = Data.Opt<string>(config, ITEM_ID_KEY);
                // Requirement id and icon override id fall back to string.Empty, while eval,
                // target, label and itemid are read with no explicit fallback.
                cachedRequirementId = Data.Opt(config, REQ_ID_KEY, string.Empty);
                cachedIconOverrideId = Data.Opt(config, ICON_OVERRIDE_ID_KEY, string.Empty);
            }

            /// <summary>
            /// The id key for this completion requirement in GS.
            /// </summary>
            public string Id
            {
                get
                {
                    return id;
                }
            }

            /// <summary>
            /// The 'eval' field for this completion requirement.
            /// </summary>
            public string Eval
            {
                get
                {
                    return cachedEval;
                }
            }

            /// <summary>
            /// The target amount for this completion requirement.
            /// </summary>
            public int Target
            {
                get
                {
                    return cachedTarget;
                }
            }

            /// <summary>
            /// The loc tag for this completion requirement.
            /// </summary>
            public string Label
            {
                get
                {
                    return cachedLabel;
                }
            }

            /// <summary>
            /// The item id for this completion requirement.
            /// </summary>
            public string ItemId
            {
                get
                {
                    return cachedItemId;
                }
            }

            /// <summary>
            /// The target item value for this completion requirement.
            /// </summary>
            public int ItemValue
            {
                // Returns the same cached "target" value as Target; no separate item-value key is
                // read.
                get
                {
                    return cachedTarget;
                }
            }

            /// <summary>
            /// The unique id that identifies this requirement.
            /// </summary>
            public string RequirementId
            {
                get
                {
                    return cachedRequirementId;
                }
            }

            public string IconOverrideId
            {
                get
                {
                    return cachedIconOverrideId;
                }
            }
        }

        /// <summary>
        /// One entry of a quest's rewards map, keyed by its map key, with "type" and "value" cached
        /// at construction.
        /// </summary>
        public class RewardDef
        {
            public const string TYPE_KEY = "type";
            public const string VALUE_KEY = "value";

            private string id;
            private string cachedType;
            private int cachedValue;

            private Dictionary<string, object> config;

            public RewardDef(string id, Dictionary<string, object> config)
            {
                this.id = id;
                this.config = config;
                CacheGSData();
            }

            private void CacheGSData()
            {
                cachedType = Data.Opt<string>(config, TYPE_KEY);
                cachedValue = Data.Opt<int>(config, VALUE_KEY);
            }

            /// <summary>
            /// The id key for this reward in GS.
            /// </summary>
            public string Id
            {
                get
                {
                    return id;
                }
            }

            /// <summary>
            /// The 'type' field for this reward.
            /// </summary>
            public string Type
            {
                get
                {
                    return cachedType;
                }
            }

            /// <summary>
            /// The target value for this reward.
            /// </summary>
            public int Value
            {
                get
                {
                    return cachedValue;
                }
            }
        }

        /// <summary>
        /// Wraps the quest's unlock block; CacheGSData passes null here when the quest has no
        /// unlock dictionary.
        /// </summary>
        public class UnlockReqDef
        {
            public const string EVAL_KEY = "eval";

            /// <summary>
            /// Group 1 lazily captures the text between "quests" and "state", and the unescaped
            /// dots match any character. For example, "quests.q1.state == 2" yields "q1".
            /// </summary>
            public static Regex QuestRequirementSearchPattern = new Regex(@"quests.(.*?).state");
            /// <summary>
            /// Plain text found with IndexOf, including the trailing space, so
            /// "account.level&gt;=3" written without spaces is not found and LevelRequirement
            /// returns 1.
            /// </summary>
            public static string LevelRequirementSearchPattern = "account.level >= ";

            private string cachedEval;

            private Dictionary<string, object> config;

            public UnlockReqDef(Dictionary<string, object> config)
            {
                this.config = config;
                CacheGSData();
            }

            private void CacheGSData()
            {
                cachedEval = Data.Opt<string>(config, EVAL_KEY);
            }

            /// <summary>
            /// Parses the 'eval' field and returns a list of quest ids
            /// required to be completed in order for this quest to be unlocked.
            /// </summary>
            public List<string> RequirementQuestIds
            {
                get
                {
                    // An empty or missing eval yields null, not an empty list.
                    if (string.IsNullOrEmpty(cachedEval))
                    {
                        return null;
                    }

                    // The list is created only on the first match, so an eval with no quest
                    // reference also returns null. Callers must handle null in both cases.
                    List<string> ids = null;
                    var matches = QuestRequirementSearchPattern.Matches(cachedEval);
                    foreach(Match match in matches)
                    {
                        if (ids == null)
                        {
                            ids = new List<string>();
                        }

                        string id = match.Groups[1].Value;
                        // Repeated ids are dropped, and first-seen order is kept. For example,
                        // "quests.a.state && quests.b.state || quests.a.state" gives ["a", "b"].
                        if (!ids.Contains(id))
                        {
                            ids.Add(id);
                        }
                    }
                    return ids;
                }
            }

            /// <summary>
            /// Parses the 'eval' field and returns the required level to
            /// unlock this quest.
            /// </summary>
            public int LevelRequirement
            {
                get
                {
                    if (string.IsNullOrEmpty(cachedEval))
                    {
                        // Level 1 is the result when there is no eval or no level clause.
                        return 1;
                    }

                    // Only the first occurrence of the level clause is used.
                    int levelIndex = cachedEval.IndexOf(LevelRequirementSearchPattern);
                    if (levelIndex == -1)
                    {
                        return 1;
                    }

                    // Takes the optional minus sign and digits right after the clause. For
                    // example, "account.level >= 12 && x" leaves "12 && x", and the match is "12".
                    // If no digit follows, the match is empty and Int32.Parse below throws
                    // FormatException; a number too large for int throws OverflowException.
                    string substr = Regex.Match(cachedEval.Substring(levelIndex + LevelRequirementSearchPattern.Length), @"^-?\d+").Value;
                    int firstBlankSpaceIndex = substr.IndexOf(' ');
                    if (firstBlankSpaceIndex != -1)
                    {
                        substr = substr.Substring(0, firstBlankSpaceIndex);
                    }
                    return Int32.Parse(substr);
                }
            }

            /// <summary>
            /// The raw 'eval' field used to construct the quest unlock requirement.
            /// </summary>
            public string Eval
            {
                get
                {
                    return cachedEval;
                }
            }
        }

        /// <summary>
        /// String values compared against QuestModelType; "epic" and "sub" are the two listed.
        /// </summary>
        public static class QuestModelTypes
        {
            public const string EPIC = "epic";
            public const string SUB = "sub";
        }

        /// <summary>
        /// Values returned by BaseQuestType.
        /// </summary>
        public static class BaseQuestTypes
        {
            public const string QUEST = "quest";
            public const string ACHIEVEMENT = "achievement";
        }

        public static class QuestActivateMethod
        {
            public const string Pull = "pull";
            public const string Push = "push";
        }

        private string cachedQuestModelType;
        private string cachedIconId;
        private int cachedPriority;
        private UnlockReqDef cachedUnlockReq;
        private string cachedActivateMethod;

        private bool cachedVisible;
        private bool cachedAutoComplete;
        private bool cachedFinalQuestChainQuest;

        /// <summary>
        /// Both lists are filled in CacheGSData and returned by reference from their properties, so
        /// callers share and can change the same instances.
        /// </summary>
        protected List<CompletionReqDef> completionReqList = new List<CompletionReqDef>();
        protected List<RewardDef> rewardDefList = new List<RewardDef>();

        public BaseQuestDef(string id) : base(id)
        {
            // Builds the same path as CONFIG_PATH plus the id, for example id "q7" gives
            // "__gs.quests.q7", before CacheGSData runs.
            fullConfigPath = "__gs.quests." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            // Base fields are cached first, before the quest-specific keys.
            base.CacheGSData();
            // A missing model type becomes string.Empty rather than null.
            cachedQuestModelType = Data.Opt(Config, QUEST_MODEL_TYPE_KEY, string.Empty);

            // On failure, the id is logged and the field keeps whatever the call wrote to it.
            if (!TryGetConfigProperty(QUEST_ICON_ID_KEY, out cachedIconId))
            {
                logger.Error("Item {0} has invalid icon id.", id);
            }

            if (!TryGetConfigProperty(PRIORITY_KEY, out cachedPriority))
            {
                logger.Error("Item {0} has invalid priority.", id);
            }

            // An UnlockReqDef is created even when null is passed for a missing unlock block, so
            // UnlockRequirement is set after construction.
            cachedUnlockReq = new UnlockReqDef(Data.Opt(Config, UNLOCK_KEY, (Dictionary<string, object>) null));

            cachedFinalQuestChainQuest = Data.Opt(Config, FINAL_QUEST_CHAIN_QUEST_KEY, false);

            var completionMap = Data.Opt(Config, COMPLETION_KEY, (Dictionary<string, object>) null);
            if (completionMap != null)
            {
                // Each child of the completion map whose value Data.Opt returns as a dictionary
                // becomes a requirement named by its key; children for which it returns null are
                // skipped. For example, {a: {target: 3}, b: "x"} gives one requirement "a".
                foreach (var cConfig in completionMap)
                {
                    var reqObj = Data.Opt(completionMap, cConfig.Key, (Dictionary<string, object>) null);
                    if (reqObj != null)
                    {
                        var completionReq = new CompletionReqDef(cConfig.Key, reqObj);
                        completionReqList.Add(completionReq);
                    }
                }
            }

            var rewardMap = Data.Opt(Config, REWARDS_KEY, (Dictionary<string, object>) null);
            if (rewardMap != null)
            {
                // Same per-entry rule as completions: only children read as dictionaries become
                // RewardDef instances, named by their keys.
                foreach (var rConfig in rewardMap)
                {
                    var rewardObj = Data.Opt(rewardMap, rConfig.Key, (Dictionary<string, object>) null);
                    if (rewardObj != null)
                    {
                        var rewardDef = new RewardDef(rConfig.Key, rewardObj);
                        rewardDefList.Add(rewardDef);
                    }
                }
            }

            if (!TryGetConfigProperty(ACTIVATE_METHOD_KEY, out cachedActivateMethod))
            {
                logger.Error("Item {0} has invalid activate method.", id);
            }

            // A quest with a missing or invalid visible flag is treated as visible and also
            // logged.
            if (!TryGetConfigProperty(VISIBLE_KEY, out cachedVisible))
            {
                cachedVisible = true;
                logger.Error("Item {0} has invalid visible flag.", id);
            }

            // AutoComplete is the inverse of "manualcomplete", which defaults to false, so quests
            // auto-complete unless that flag is true.
            cachedAutoComplete = !Data.Opt(Config, MANUAL_COMPLETE_KEY, false);
        }

        /// <summary>
        /// Virtual; this class reports QUEST, and BaseQuestTypes also defines ACHIEVEMENT.
        /// </summary>
        public virtual string BaseQuestType
        {
            get { return BaseQuestTypes.QUEST; }
        }

        public string QuestModelType
        {
            get { return cachedQuestModelType; }
        }

        public string IconId
        {
            get { return cachedIconId; }
        }

        public int Priority
        {
            get { return cachedPriority; }
        }

        public UnlockReqDef UnlockRequirement
        {
            get { return cachedUnlockReq; }
        }

        /// <summary>
        /// All the completion requirements for this quest.
        /// </summary>
        public List<CompletionReqDef> CompletionReqList
        {
            get { return completionReqList; }
        }

        public List<RewardDef> RewardDefList
        {
            get { return rewardDefList; }
        }

        public string ActivateMethod
        {
            get { return cachedActivateMethod; }
        }

        /// <summary>
        /// Flag to indicate whether or not this quest is
        /// visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return cachedVisible;
            }
        }

        /// <summary>
        /// Flag to indicate whether or not this quest should
        /// be automatically completed once it's progress reaches it's
        /// target value
        /// </summary>
        public bool AutoComplete
        {
            get
            {
                return cachedAutoComplete;
            }
        }

        /// <summary>
        /// Flag to indicate whether or not this quest is the last quest in the chain of
        /// quests of it's type.
        /// </summary>
        public bool FinalQuestChainQuest
        {
            get
            {
                return cachedFinalQuestChainQuest;
            }
        }
    }
}
