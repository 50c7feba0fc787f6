/*
 * Quest definition for one achievement, read from "__gs.quests.<id>" and cached in the
 * constructor. CacheGSData stores the tier, the platform flag and the group id. It then turns each
 * completion entry into a CompletionReqDef and each reward entry into a RewardDef, adding them to
 * completionReqList and rewardDefList. Group is not set here and is only assigned through its
 * public setter.
 */
using System.Collections.Generic;
using gs;
using gs.data;
using UnityEngine;

namespace Kitty.DataModel
{
    public class AchievementDef : BaseQuestDef
    {
        public const string GROUP_ID_KEY = "groupid";
        public const string IS_PLATFORM_ACHIEVEMENT_KEY = "isplatformachievement";
        public const string TIER_KEY = "tier";

        static gs.log.Logger logger = LoggerFactory.GetLogger<AchievementDef>();

        private string cachedGroupId;
        private bool cachedIsPlatformAchievement;
        private int cachedTier;

        public AchievementDef(string id)
            : base(id)
        {
            fullConfigPath = "__gs.quests." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            // Tier defaults to 1 and the platform flag to false. Both are read before the group id
            // check, so they are cached even when later steps return early.
            cachedIsPlatformAchievement = Config.Opt<bool>(IS_PLATFORM_ACHIEVEMENT_KEY, false);
            cachedTier = Config.Opt<int>(TIER_KEY, 1);

            // Each missing section returns early with a logged error. With no group id, completion
            // and rewards are both skipped. With no completion section, rewards are skipped.
            if(!TryGetConfigProperty(GROUP_ID_KEY, out cachedGroupId))
            {
                logger.Error("Missing Group Id");
                return;
            }

            // Cache completion requirements
            var completionConfig = Config.Opt<Dictionary<string,object>>(COMPLETION_KEY);
            if(completionConfig == null)
            {
                logger.Error("Missing Completion Data");
                return;
            }

            foreach(var kvp in completionConfig)
            {
                var completionReqDict = completionConfig.Opt<Dictionary<string, object>>(kvp.Key);

                // Entries whose value is not a dictionary are skipped without a log. The entry key
                // is passed to CompletionReqDef together with its dictionary.
                if (completionReqDict != null) {
                    CompletionReqDef completedReqDef = new CompletionReqDef(kvp.Key, completionReqDict);
                    completionReqList.Add(completedReqDef);
                }
            }

            // Cache reward defs
            var rewardConfig = Config.Opt<Dictionary<string, object>>(REWARDS_KEY);
            if (rewardConfig == null) {
                logger.Error("Missing Rewards Data");
                return;
            }

            foreach(var kvp in rewardConfig)
            {
                var rewardsDict = rewardConfig.Opt<Dictionary<string, object>>(kvp.Key);
                if(rewardsDict != null)
                {
                    RewardDef rewardDef = new RewardDef(kvp.Key, rewardsDict);
                    rewardDefList.Add(rewardDef);
                }
            }
        }

        public override string BaseQuestType
        {
            get
            {
                return "achievement";
            }
        }

        public int Tier
        {
            get
            {
                return cachedTier;
            }
        }

        public string GroupId
        {
            get
            {
                return cachedGroupId;
            }
        }

        public bool IsPlatformAchievement
        {
            get
            {
                return cachedIsPlatformAchievement;
            }
        }

        public AchievementGroupDef Group { get; set; }
    }
}
