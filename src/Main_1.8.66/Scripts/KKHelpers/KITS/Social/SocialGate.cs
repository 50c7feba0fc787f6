/*
 * Answers whether social features are on, reading global settings on every call and defaulting to
 * false when a flag is absent. Several gates build on others: clan chat, clan competition and clan
 * unlocking all require the clan flag. Competition bonus and competition helping further need a
 * usable clubhouse. Helping also needs the social help manager enabled and, when configured, a
 * completed quest. Nothing is cached, so results follow changes to globals and player progress.
 */
using UnityEngine;
using Kitty.Managers;
using Kitty.DataModel;

namespace Kitty.Social
{
    public static class SocialGate
    {
        #region Friend

        public static bool FriendFeatureEnabled
        {
            get
            {
                return GlobalsManager.Opt<bool>("friend-feature-enabled", false);
            }
        }
        #endregion

        #region Visiting

        public static bool VisitingFeatureEnabled
        {
            get
            {
                return GlobalsManager.Opt<bool>("visiting-feature-enabled", false);
            }
        }
        #endregion

        #region Helping

        public static bool HelpingFeatureEnabled
        {
            get
            {
                // All three checks must pass; any one failing returns false.
                if (!SocialHelpManager.IsSocialHelpEnabled)
                {
                    return false;
                }

                if (!GlobalsManager.Opt<bool>("helping-feature-enabled", false))
                {
                    return false;
                }

                // An empty or absent quest id means no quest is required.
                string questId = GlobalsManager.Opt<string>("social-help-required-completed-quest-id", string.Empty);
                if (!string.IsNullOrEmpty(questId) && !KittyQuestManager.IsQuestCompleted(questId))
                {
                    return false;
                }

                return true;
            }
        }
        #endregion

        #region Facebook

        public static bool FacebookFeatureEnabled
        {
            get
            {
                return GlobalsManager.Opt<bool>("facebook-feature-enabled", false);
            }
        }
        #endregion

        #region clans
        public static bool ClanFeatureEnabled
        {
            get
            {
                return GlobalsManager.Opt<bool>("clan-feature-enabled", false);
            }
        }

        public static bool ClanChatFeaturedEnabled
        {
            get
            {
                return ClanFeatureEnabled && GlobalsManager.Opt<bool>("clan-chat-feature-enabled", false);
            }
        }

        public static bool ClanCompFeatureEnabled
        {
            get
            {
                // Returns false without reading the competition flag when clans are off.
                if (!ClanFeatureEnabled) return false;

                return GlobalsManager.Opt<bool>("clan-comp-enabled", false);
            }
        }

        /// <summary>
        /// Same condition as CompetitionHelpingUnlocked: competitions enabled and the clubhouse
        /// unlocked and usable.
        /// </summary>
        public static bool CompetitionBonusUnlocked
        {
            get
            {
                return ClanCompFeatureEnabled
                    && BuildingManager.IsBuildingUnlockedAndUseable("clubhouse");
            }
        }

        public static bool CompetitionHelpingUnlocked
        {
            get
            {
                return ClanCompFeatureEnabled
                    && BuildingManager.IsBuildingUnlockedAndUseable("clubhouse");
            }
        }
        #endregion

        #region social hub
        public static bool SocialHubUnlocked
        {
            get
            {
                // Reaching the configured level exactly counts; with a threshold of 10, level 10
                // returns true and level 9 false.
                return PlayerModel.Instance.Level >= GlobalsManager.Opt<int>("social-hub-unlock-level");
            }
        }
        #endregion

        /// <summary>
        /// Needs both the clan flag and a usable clubhouse; ManageClanBuildingAction uses this to
        /// decide whether to open clan screens.
        /// </summary>
        public static bool ClanFeatureUnlocked
        {
            get
            {
                if (!ClanFeatureEnabled)
                {
                    return false;
                }

                return BuildingManager.IsBuildingUnlockedAndUseable("clubhouse");
            }
        }

        /// <summary>
        /// Unlike ClanFeatureUnlocked, this depends on quest progress. A quest id must be
        /// configured, and that quest's state must reach the configured threshold, default 4. With
        /// the default, state 3 returns false and state 4 true, and an empty quest id always
        /// returns false.
        /// </summary>
        public static bool ClanFeatureUIUnlocked
        {
            get
            {
                if (!ClanFeatureEnabled)
                {
                    return false;
                }

                string questId = GlobalsManager.Opt<string>("clan-feature-ui-unlock-quest-id", string.Empty);
                if (string.IsNullOrEmpty(questId) || KittyQuestManager.GetQuestState(questId) < GlobalsManager.Opt<int>("clan-feature-ui-unlock-quest-state", 4))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
