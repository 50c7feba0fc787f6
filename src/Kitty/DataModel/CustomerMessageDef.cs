/*
 * Points the definition at "customermessages.<id>" and copies each setting into a property with a
 * private setter. Readers therefore see the values of the last CacheGSData run, not the live
 * config.
 */
using System.Collections.Generic;
using gs.data;

namespace Kitty.DataModel
{
    /// <summary>
    /// A message shown to the player when its trigger fires, config "customermessages.&lt;id&gt;": whether it is
    /// enabled, its trigger and priority (lower first), the level and quest phase that activate it, how often it
    /// may be shown (MaxViews, -1 without limit; cooldowns in the unit of ServerTimestampManager's timestamps),
    /// an optional evaluator with parameters, and the view (asset id and parameters) that shows it.
    /// </summary>
    public class CustomerMessageDef : BaseDefinition
    {
        /// <summary>
        /// These are the config path root and the keys of one message's entry. Each key is read
        /// once in CacheGSData.
        /// </summary>
        public const string CONFIG_PATH = "customermessages";
        public const string ENABLED_KEY = "enabled";
        public const string TRIGGER_KEY = "trigger";
        public const string PRIORITY_KEY = "priority";
        public const string ACTIVATE_LEVEL_KEY = "activatelevel";
        public const string ACTIVATE_QUEST_ID_KEY = "activatequestid";
        public const string ACTIVATE_QUEST_PHASE_KEY = "activatequestphase";
        public const string MAX_VIEWS_KEY = "maxviews";
        public const string COOLDOWN_TIME_KEY = "cooldowntime";
        public const string GLOBAL_COOLDOWN_TIME_KEY = "globalcooldowntime";
        public const string EVALUATOR_ID_KEY = "evaluatorid";
        public const string EVALUATOR_PARAMS_KEY = "evaluatorparams";
        public const string VIEW_ID_KEY = "viewid";
        public const string VIEW_PARAMS_KEY = "viewparams";

        public CustomerMessageDef(string id) : base(id)
        {
            // The path has to be set before CacheGSData, which reads every field through Config.
            // With id "welcome" the entry read is "customermessages.welcome".
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            // Base caching runs before the reads below, which all go through Config.
            base.CacheGSData();
            // An entry without "enabled" counts as on. Numeric fields left out default to 0
            // (MaxViews to -1), and string ids default to null.
            Enabled = Data.Opt<bool>(Config, ENABLED_KEY, true);
            Trigger = Data.Opt<string>(Config, TRIGGER_KEY, null);
            Priority = Data.Opt<int>(Config, PRIORITY_KEY, 0);
            ActivateLevel = Data.Opt<int>(Config, ACTIVATE_LEVEL_KEY, 0);
            ActivateQuestId = Data.Opt<string>(Config, ACTIVATE_QUEST_ID_KEY, null);
            ActivateQuestPhase = Data.Opt<int>(Config, ACTIVATE_QUEST_PHASE_KEY, 0);
            MaxViews = Data.Opt<int>(Config, MAX_VIEWS_KEY, -1);
            CooldownTime = Data.Opt<long>(Config, COOLDOWN_TIME_KEY, 0L);
            GlobalCooldownTime = Data.Opt<long>(Config, GLOBAL_COOLDOWN_TIME_KEY, 0L);
            EvaluatorId = Data.Opt<string>(Config, EVALUATOR_ID_KEY, null);
            // Both parameter maps fall back to an empty dictionary. EvaluatorParams and ViewParams
            // are never null, so callers can look keys up without a null check.
            EvaluatorParams = Data.Opt<Dictionary<string, object>>(Config, EVALUATOR_PARAMS_KEY, null) ?? new Dictionary<string, object>();
            ViewId = Data.Opt<string>(Config, VIEW_ID_KEY, null);
            ViewParams = Data.Opt<Dictionary<string, object>>(Config, VIEW_PARAMS_KEY, null) ?? new Dictionary<string, object>();
        }

        public bool Enabled { get; private set; }

        public string Trigger { get; private set; }

        public int Priority { get; private set; }

        public int ActivateLevel { get; private set; }

        public string ActivateQuestId { get; private set; }

        public int ActivateQuestPhase { get; private set; }

        public int MaxViews { get; private set; }

        public long CooldownTime { get; private set; }

        public long GlobalCooldownTime { get; private set; }

        public string EvaluatorId { get; private set; }

        public Dictionary<string, object> EvaluatorParams { get; private set; }

        public string ViewId { get; private set; }

        public Dictionary<string, object> ViewParams { get; private set; }
    }
}
