/*
 * Persists daily quest state: a reward value, a rollover timer id, one discounted offer, and
 * per-task progress models keyed by task id under dq_tasks. Each property keeps a cached field.
 * Getters return that field, and setters update it before writing the same value into the state
 * dictionary, so reads never touch state. CacheGSData fills the caches once from state, using -1
 * for missing reward, offer count and discount, and builds a task model for each stored task
 * entry. DailyQuestsTaskModel does the same for one task's sub-dictionary, which it receives
 * through Init.
 */
using System.Collections.Generic;
using gs;
using gs.data;

namespace Kitty.DataModel.DailyQuests
{	
	public class DailyQuestModel : BaseModel
	{
        public const string STATE_PATH = "dailyquest";
        /// <summary>
        /// Same value the caches use for an unset integer.
        /// </summary>
        public const int EMPTY_INT = -1;

        private const string DAILY_QUESTS_TASKS_KEY = "dq_tasks";
        private const string DAILY_QUESTS_REWARD_VALUE_KEY = "dq_rew_val";
        private const string DAILY_QUESTS_ROLLOVER_TIMER_ID = "timerid";
        private const string DAILY_QUESTS_OFFER_ITEMID = "dq_o_id";
        private const string DAILY_QUESTS_OFFER_COUNT = "dq_o_c";
        private const string DAILY_QUESTS_OFFER_DISCOUNT = "dq_o_dis";
        private const string DAILY_QUESTS_OFFER_TYPE_ID = "dq_o_type";

        private int cachedRewardValue;
        private string cachedRollOverTimerID;
        private string cachedOfferItemId;
        private int cachedOfferItemCount;
        private int cachedOfferDiscount;
        private string cachedOfferTypeId;
        /// <summary>
        /// Maps each task id to its task model; CacheGSData fills it from state and
        /// CreateTasksModel adds to it.
        /// </summary>
        private Dictionary<string, DailyQuestsTaskModel> tasksModels = new Dictionary<string, DailyQuestsTaskModel>();

        public DailyQuestModel(IDictionary<string, object> stateData)
		{
            this.stateData = stateData;
            // With null state nothing is cached, so integer properties read 0 rather than -1 and
            // string properties read null.
            if (stateData != null)
            {
                CacheGSData();
            }
		}

        public int RewardValue
        {
            get
            {
                return cachedRewardValue;
            }
            set
            {
                cachedRewardValue = value;
                SetStateProperty<int>(DAILY_QUESTS_REWARD_VALUE_KEY, cachedRewardValue);
            }
        }

        public string RollOverTimerID
        {
            get
            {
                return cachedRollOverTimerID;
            }
            set
            {
                cachedRollOverTimerID = value;
                SetStateProperty<string>(DAILY_QUESTS_ROLLOVER_TIMER_ID, cachedRollOverTimerID);
            }
        }
        #region Offer

        public string OfferItemID
        {
            get
            {
                return cachedOfferItemId;
            }
            set
            {
                cachedOfferItemId = value;
                SetStateProperty<string>(DAILY_QUESTS_OFFER_ITEMID, cachedOfferItemId);
            }
        }

        public int OfferItemCount
        {
            get
            {
                return cachedOfferItemCount;
            }
            set
            {
                cachedOfferItemCount = value;
                SetStateProperty<int>(DAILY_QUESTS_OFFER_COUNT, cachedOfferItemCount);
            }
        }

        public int OfferItemDiscount
        {
            get
            {
                return cachedOfferDiscount;
            }
            set
            {
                cachedOfferDiscount = value;
                SetStateProperty<int>(DAILY_QUESTS_OFFER_DISCOUNT, cachedOfferDiscount);
            }
        }

        public string OfferTypeId
        {
            get
            {
                return cachedOfferTypeId;
            }
            set
            {
                cachedOfferTypeId = value;
                SetStateProperty<string>(DAILY_QUESTS_OFFER_TYPE_ID, cachedOfferTypeId);
            }
        }
        #endregion

        public DailyQuestsTaskModel CreateTasksModel(string id)
        {
            // Makes sure the dq_tasks container exists in state before the nested path below is
            // written.
            if (!gs.data.Data.Has(State, DAILY_QUESTS_TASKS_KEY))
            {
                SetStateProperty<Dictionary<string, object>>(DAILY_QUESTS_TASKS_KEY, new Dictionary<string, object>());
            }

            // For an id of daily1 the path is dq_tasks.daily1.
            string path = DAILY_QUESTS_TASKS_KEY + "." + id;
            var newStateDict = new Dictionary<string, object>();
            // Replaces any state already stored for this id with an empty dictionary, and the same
            // dictionary object is passed to the task model's Init.
            SetStateProperty<Dictionary<string, object>>(path, newStateDict);

            var model = new DailyQuestsTaskModel();
            model.Init(id, newStateDict);

            // A second call with the same id throws ArgumentException here, after the state entry
            // has already been replaced.
            tasksModels.Add(id, model);

            return model;
        }

        /// <summary>
        /// Returns null for an id that has no task model.
        /// </summary>
        public DailyQuestsTaskModel GetTasksModel(string id)
        {
            if (tasksModels.ContainsKey(id))
            {
                return tasksModels[id];
            }
            return null;
        }

        public void DeleteTasks()
        {
            // The in-memory task models are cleared only when the tasks key exists in state.
            if (gs.data.Data.Has(State, DAILY_QUESTS_TASKS_KEY))
            {
                gs.data.Data.Del(State, DAILY_QUESTS_TASKS_KEY);
                tasksModels.Clear();
            }
        }

        public void DeleteReward()
        {
            if (gs.data.Data.Has(State, DAILY_QUESTS_REWARD_VALUE_KEY))
            {
                gs.data.Data.Del(State, DAILY_QUESTS_REWARD_VALUE_KEY);
                // Resets to -1, the same marker CacheGSData uses when the reward is missing.
                this.cachedRewardValue = -1;
            }
        }

        public void DeleteOffer()
        {
            // Each offer field is removed independently; integer caches reset to -1 and string
            // caches reset to an empty string.
            if (gs.data.Data.Has(State, DAILY_QUESTS_OFFER_ITEMID))
            {
                gs.data.Data.Del(State, DAILY_QUESTS_OFFER_ITEMID);
                this.cachedOfferItemId = string.Empty;
            }

            if (gs.data.Data.Has(State, DAILY_QUESTS_OFFER_COUNT))
            {
                gs.data.Data.Del(State, DAILY_QUESTS_OFFER_COUNT);
                this.cachedOfferItemCount = -1;
            }

            if (gs.data.Data.Has(State, DAILY_QUESTS_OFFER_DISCOUNT))
            {
                gs.data.Data.Del(State, DAILY_QUESTS_OFFER_DISCOUNT);
                this.cachedOfferDiscount = -1;
            }

            if (gs.data.Data.Has(State, DAILY_QUESTS_OFFER_TYPE_ID))
            {
                gs.data.Data.Del(State, DAILY_QUESTS_OFFER_TYPE_ID);
                this.cachedOfferTypeId = string.Empty;
            }
        }
        protected override void CacheGSData()
        {
            // Base caching runs before the derived fields are read.
            base.CacheGSData();

            Dictionary<string, object> tasksStateDicts;

            // Each stored entry becomes a task model; an entry whose value is not a Dictionary
            // gets null state through the as cast.
            if (TryGetStateProperty(DAILY_QUESTS_TASKS_KEY, out tasksStateDicts, true))
            {
                foreach (var tasksStateDict in tasksStateDicts)
                {
                    var taskModel = new DailyQuestsTaskModel();
                    taskModel.Init(tasksStateDict.Key, tasksStateDict.Value as Dictionary<string, object>);
                    this.tasksModels.Add(tasksStateDict.Key, taskModel);
                }
            }

            // A missing reward value is cached as -1, the same unset marker used for the offer
            // count and discount below.
            if (!TryGetStateProperty(DAILY_QUESTS_REWARD_VALUE_KEY, out cachedRewardValue, true))
            {
                cachedRewardValue = -1;
            }

            TryGetStateProperty(DAILY_QUESTS_ROLLOVER_TIMER_ID, out cachedRollOverTimerID, true);

            TryGetStateProperty(DAILY_QUESTS_OFFER_ITEMID, out cachedOfferItemId, true);

            if (!TryGetStateProperty(DAILY_QUESTS_OFFER_COUNT, out cachedOfferItemCount, true))
            {
                cachedOfferItemCount = -1;
            }

            if (!TryGetStateProperty(DAILY_QUESTS_OFFER_DISCOUNT, out cachedOfferDiscount, true))
            {
                cachedOfferDiscount = -1;
            }

            TryGetStateProperty(DAILY_QUESTS_OFFER_TYPE_ID, out cachedOfferTypeId, true);
        }
	}


    /// <summary>
    /// Tracks one daily task's progress in its own state sub-dictionary: a starting count, a delta,
    /// and the collected and toaster-shown flags. Init supplies the id and state and fills the
    /// caches; until it runs, Id is null and the caches hold defaults.
    /// </summary>
    public class DailyQuestsTaskModel : BaseModel
	{
        private const string STARTING_KEY = "dqt_start";
        private const string DELTA_KEY = "dqt_delta";
        private const string COLLECTED_KEY = "dqt_collected";
        private const string TOASTER_SHOWN_KEY = "dqt_toaster";

        private string id;
        private int cachedStartingCount;
        private int cachedDelta;
        private bool cachedCollected;
        private bool cachedToasterShown;

        public DailyQuestsTaskModel()
		{
		}

        public string Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// As in the parent model, each setter updates its cache and then writes the value under
        /// its own key in this task's state.
        /// </summary>
        public int StartingCount
        {
            get
            {
                return cachedStartingCount;
            }
            set
            {
                cachedStartingCount = value;
                SetStateProperty<int>(STARTING_KEY, cachedStartingCount);
            }
        }

        public int Delta
        {
            get
            {
                return cachedDelta;
            }
            set
            {
                cachedDelta = value;
                SetStateProperty<int>(DELTA_KEY, cachedDelta);
            }
        }

        public bool Collected   
        {
            get
            {
                return cachedCollected;
            }
            set
            {
                cachedCollected = value;
                SetStateProperty<bool>(COLLECTED_KEY, cachedCollected);
            }
        }

        public bool ToasterShown
        {
            get
            {
                return cachedToasterShown;
            }
            set
            {
                cachedToasterShown = value;
                SetStateProperty<bool>(TOASTER_SHOWN_KEY, cachedToasterShown);
            }
        }
        public void Init(string id, IDictionary<string,object> stateData)
        {
            this.id = id;
            // Id and state are set before caching because CacheGSData reads through stateData.
            this.stateData = stateData;

            CacheGSData();
        }

        #region Private Methods

        protected override void CacheGSData()
        {
            base.CacheGSData();
            // Unlike the parent model, these reads have no -1 fallback.
            TryGetStateProperty(STARTING_KEY, out cachedStartingCount, true);
            TryGetStateProperty(DELTA_KEY, out cachedDelta, true);
            TryGetStateProperty(COLLECTED_KEY, out cachedCollected, true);
            TryGetStateProperty(TOASTER_SHOWN_KEY, out cachedToasterShown, true);
        }

        #endregion
    }
}
