/*
 * Loads one daily-quest task from config under dq_tasks.<id>: a required count range, a reward
 * type, a reward count range and a per-level reward multiplier. The constructor sets the path and
 * caches all six values at once; the properties only return those cached values.
 */
using gs;
using gs.log;
using gs.util;
using gs.data;


using Kitty.Managers;

namespace Kitty.DataModel.DailyQuests
{
    public class DailyQuestsTaskDef : BaseDefinition
    {
        public const string CONFIG_PATH = "dq_tasks";

        private const string TASK_MIN_COUNT = "reqmincount";
        private const string TASK_MAX_COUNT = "reqmaxcount";
        private const string TASK_REWARD_TYPE = "rewardtype";
        private const string TASK_REWARD_MIN = "rewardmincount";
        private const string TASK_REWARD_MAX = "rewardmaxcount";
        private const string TASK_REWARD_LEVEL_MULTIPLIER = "rewardlevelmultiplier";

        private int cachedMinCount;
        private int cachedMaxCount;
        private string cachedRewardType;
        private int cachedRewardMin;
        private int cachedRewardMax;
        private float cachedRewardLevelMultiplier;

        /// <summary>
        /// e.g. id "t1" reads its values from "dq_tasks.t1".
        /// </summary>
        public DailyQuestsTaskDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        #region Properties
        /// <summary>
        /// MinCount and MaxCount come from reqmincount and reqmaxcount; they are not compared with
        /// each other in this class.
        /// </summary>
        public int MinCount
        {
            get
            {
                return cachedMinCount;
            }
        }

        public int MaxCount
        {
            get
            {
                return cachedMaxCount;
            }
        }

        public string RewardType
        {
            get
            {
                return cachedRewardType;
            }
        }

        public int RewardMin
        {
            get
            {
                return cachedRewardMin;
            }
        }

        public int RewardMax
        {
            get
            {
                return cachedRewardMax;
            }
        }

        /// <summary>
        /// Float read from rewardlevelmultiplier; it is not applied anywhere in this class.
        /// </summary>
        public float RewardLevelMultiplier
        {
            get
            {
                return cachedRewardLevelMultiplier;
            }
        }

        #endregion

        /// <summary>
        /// Every lookup's success flag is ignored, so a missing key is neither logged nor given a
        /// fallback, and the field keeps whatever TryGetConfigProperty assigned. It does not call
        /// base.CacheGSData.
        /// </summary>
        protected override void CacheGSData()
        {
            this.TryGetConfigProperty(TASK_MIN_COUNT, out cachedMinCount, true);
            this.TryGetConfigProperty(TASK_MAX_COUNT, out cachedMaxCount, true);
            this.TryGetConfigProperty(TASK_REWARD_TYPE, out cachedRewardType, true);
            this.TryGetConfigProperty(TASK_REWARD_MIN, out cachedRewardMin, true);
            this.TryGetConfigProperty(TASK_REWARD_MAX, out cachedRewardMax, true);
            this.TryGetConfigProperty(TASK_REWARD_LEVEL_MULTIPLIER, out cachedRewardLevelMultiplier, true);
        }
    }
}
