using System;
using System.Collections.Generic;
using System.Globalization;
using gs.configuration;
using gs.data;
using gs.eval.parser;
using gs.log;
using gs.state;

namespace gs.quest
{
    /// <summary>
    /// The QuestManager that GS.Init builds.
    /// - Definitions: the configuration's "__gs.quests.ID" maps. "unlock.eval" is a condition (gs.eval.parser) that
    ///   unlocks the quest (none: always); each "completion.REQ" has an "eval" giving the progress (a number, or a
    ///   condition that counts as its "target" when true) and a "target"; "manualcomplete" true keeps a quest whose
    ///   requirements are met COMPLETED until CompleteManualQuest; "rewards" is handed out by GetReward.
    /// - State: each quest's record is the player's state at "quests.ID", made ({"state": 0}) when first asked for;
    ///   "state" is a GSEnum.QuestState number, "start_ts" the time (Unix ms) it was activated. The conditions read
    ///   the player's state, and the SessionStore (values kept for this session only) under "session.".
    /// - RunChecks: a LOCKED quest whose unlock condition holds becomes AVAILABLE; an ACTIVE quest whose completion
    ///   requirements are met becomes COMPLETED (manual) or TURNED_IN; a COMPLETED one whose requirements are no
    ///   longer met goes back to ACTIVE. Passes repeat until nothing changes, so a quest can unlock on one that just
    ///   finished. OnQuestStateChanged is raised for each change. With WhitelistedQuests set (a set of state records),
    ///   only those quests are checked.
    /// - ActivateQuest makes an AVAILABLE quest ACTIVE; the game moves TURNED_IN quests on itself. IsDirty says a
    ///   check is due (after ActivateQuest, or set by the game); Update() runs it.
    /// </summary>
    public class DefaultQuestManager : QuestManager
    {
        public const string CONFIG_PATH = "__gs.quests";
        public const string STATE_PATH = "quests";
        public const string STATE_KEY = "state";
        public const string START_TIMESTAMP_KEY = "start_ts";
        public const string PROGRESS_KEY = "progress";
        public const string SESSION_PATH = "session";

        private static readonly Logger logger = LoggerFactory.GetLogger<DefaultQuestManager>();

        private readonly Configuration configuration;
        private readonly StateManager stateManager;

        public DefaultQuestManager(Configuration configuration, StateManager stateManager)
        {
            this.configuration = configuration;
            this.stateManager = stateManager;
        }

        public event EventHandler OnQuestStateChanged;

        /// <summary>The state records of the quests RunChecks looks at; null for all.</summary>
        public HashSet<object> WhitelistedQuests { get; set; }

        /// <summary>Values for this session only; the conditions read them under "session.". May be null.</summary>
        public IDictionary<string, object> SessionStore { get; set; }

        /// <summary>True when a check is due; Update() runs it.</summary>
        public bool IsDirty { get; set; }

        private IDictionary<string, object> Definitions
        {
            get { return Data.Opt<IDictionary<string, object>>(configuration.data, CONFIG_PATH, null) ?? new Dictionary<string, object>(); }
        }

        public IDictionary<string, object> GetQuestState(string id)
        {
            if (string.IsNullOrEmpty(id) || GetDefinition(id) == null)
            {
                return null;
            }
            string path = STATE_PATH + "." + id;
            IDictionary<string, object> record = Data.Opt<IDictionary<string, object>>(stateManager.State, path, null);
            if (record == null)
            {
                record = Data.Obj(STATE_KEY, (int)GSEnum.QuestState.LOCKED);
                Data.Set(stateManager.State, path, record);
            }
            return record;
        }

        public IDictionary<string, object> GetQuestStates(int state)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (string id in new List<string>(Definitions.Keys))
            {
                IDictionary<string, object> record = GetQuestState(id);
                if (record != null && StateOf(record) == state)
                {
                    result[id] = record;
                }
            }
            return result;
        }

        public bool ActivateQuest(string id)
        {
            IDictionary<string, object> record = GetQuestState(id);
            if (record == null || StateOf(record) != (int)GSEnum.QuestState.AVAILABLE)
            {
                return false;
            }
            Data.Set(record, START_TIMESTAMP_KEY, (double)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            ChangeState(id, record, GSEnum.QuestState.ACTIVE);
            IsDirty = true;
            return true;
        }

        public bool CompleteManualQuest(string id)
        {
            IDictionary<string, object> record = GetQuestState(id);
            if (record == null)
            {
                return false;
            }
            int state = StateOf(record);
            if (state != (int)GSEnum.QuestState.COMPLETED
                && !(state == (int)GSEnum.QuestState.ACTIVE && CheckCompletionRequirements(id, CheckData())))
            {
                return false;
            }
            ChangeState(id, record, GSEnum.QuestState.TURNED_IN);
            IsDirty = true;
            return true;
        }

        public void Update()
        {
            if (IsDirty)
            {
                RunChecks();
            }
        }

        public void RunChecks()
        {
            IsDirty = false;
            List<string> ids = new List<string>(Definitions.Keys);
            // each pass that changes something may unlock or complete another quest; a state can only move forward
            // (or back once from COMPLETED), so the passes end
            for (int pass = 0; pass <= 2 * ids.Count + 1; pass++)
            {
                bool changed = false;
                foreach (string id in ids)
                {
                    IDictionary<string, object> record = GetQuestState(id);
                    if (record == null || (WhitelistedQuests != null && !WhitelistedQuests.Contains(record)))
                    {
                        continue;
                    }
                    changed |= Check(id, record);
                }
                if (!changed)
                {
                    return;
                }
            }
            logger.Warn("Quest checks did not settle");
        }

        /// <summary>True when the quest's unlock condition holds over state (the player's state); true when it has none.</summary>
        public bool CheckUnlockedRequirements(string id, IDictionary<string, object> state)
        {
            string eval = Data.Opt<string>(GetDefinition(id), "unlock.eval", null);
            return string.IsNullOrEmpty(eval) || Evaluate(eval, state) == "true";
        }

        /// <summary>True when every completion requirement of the quest reaches its target over state.</summary>
        public bool CheckCompletionRequirements(string id, IDictionary<string, object> state)
        {
            foreach (KeyValuePair<string, object> req in Requirements(id))
            {
                if (Progress(req.Value, state) < Data.Opt<long>(req.Value, "target", 0L))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Each completion requirement's progress now: requirement id → {"progress": number}; null for an unknown quest.</summary>
        public IDictionary<string, object> GetRawProgress(string id)
        {
            if (GetDefinition(id) == null)
            {
                return null;
            }
            IDictionary<string, object> data = CheckData();
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> req in Requirements(id))
            {
                result[req.Key] = Data.Obj(PROGRESS_KEY, Progress(req.Value, data));
            }
            return result;
        }

        /// <summary>The quest's "rewards" map from the configuration, or null.</summary>
        public IDictionary<string, object> GetReward(string id)
        {
            return Data.Opt<IDictionary<string, object>>(GetDefinition(id), "rewards", null);
        }

        private bool Check(string id, IDictionary<string, object> record)
        {
            switch ((GSEnum.QuestState)StateOf(record))
            {
                case GSEnum.QuestState.LOCKED:
                    if (CheckUnlockedRequirements(id, CheckData()))
                    {
                        ChangeState(id, record, GSEnum.QuestState.AVAILABLE);
                        return true;
                    }
                    return false;
                case GSEnum.QuestState.ACTIVE:
                    if (CheckCompletionRequirements(id, CheckData()))
                    {
                        bool manual = Data.Opt<bool>(GetDefinition(id), "manualcomplete", false);
                        ChangeState(id, record, manual ? GSEnum.QuestState.COMPLETED : GSEnum.QuestState.TURNED_IN);
                        return true;
                    }
                    return false;
                case GSEnum.QuestState.COMPLETED:
                    if (!CheckCompletionRequirements(id, CheckData()))
                    {
                        ChangeState(id, record, GSEnum.QuestState.ACTIVE);
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        private void ChangeState(string id, IDictionary<string, object> record, GSEnum.QuestState state)
        {
            logger.Debug("Quest {0}: {1} -> {2}", id, (GSEnum.QuestState)StateOf(record), state);
            Data.Set(record, STATE_KEY, (int)state);
            if (OnQuestStateChanged != null)
            {
                OnQuestStateChanged(this, new QuestEventArgs(id));
            }
        }

        private IDictionary<string, object> GetDefinition(string id)
        {
            return Data.Opt<IDictionary<string, object>>(Definitions, id, null);
        }

        private IEnumerable<KeyValuePair<string, object>> Requirements(string id)
        {
            IDictionary<string, object> completion = Data.Opt<IDictionary<string, object>>(GetDefinition(id), "completion", null);
            if (completion == null)
            {
                yield break;
            }
            foreach (KeyValuePair<string, object> req in completion)
            {
                if (req.Value is IDictionary<string, object>)
                {
                    yield return req;
                }
            }
        }

        /// <summary>The data the conditions read: the player's state, with the SessionStore under "session".</summary>
        private IDictionary<string, object> CheckData()
        {
            IDictionary<string, object> state = stateManager.State;
            if (SessionStore == null)
            {
                return state;
            }
            Dictionary<string, object> data = new Dictionary<string, object>(state);
            data[SESSION_PATH] = SessionStore;
            return data;
        }

        private static int StateOf(IDictionary<string, object> record)
        {
            return Data.Opt<int>(record, STATE_KEY, (int)GSEnum.QuestState.LOCKED);
        }

        private static long Progress(object req, IDictionary<string, object> data)
        {
            string eval = Data.Opt<string>(req, "eval", null);
            if (string.IsNullOrEmpty(eval))
            {
                return 0;
            }
            string value = Evaluate(eval, data);
            if (value == "true")
            {
                return Math.Max(Data.Opt<long>(req, "target", 0L), 1L);
            }
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return (long)Math.Floor(number);
            }
            return 0;
        }

        private static string Evaluate(string eval, IDictionary<string, object> data)
        {
            return new ExpressionParser(eval, data).parse();
        }
    }
}
