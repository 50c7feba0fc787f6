/*
 * Definition for an achievement group, read from "achievementgroups.<id>" with short config keys
 * and cached once in the constructor. The AchievementDefs list starts empty and is filled from
 * outside through its getter or setter. SortAchievements then orders that list by tier. Every
 * property returns the cached value, so later config changes are not picked up.
 */
using System;
using System.Collections.Generic;
using gs.data;
using UnityEngine;

namespace Kitty.DataModel
{
    public class AchievementGroupDef : BaseDefinition
    {
        public const string CONFIG_PATH = "achievementgroups";

        public const string TITLE_STRING_KEY = "ts";
        public const string DESCRIPTION_STRING_KEY = "ds";
        public const string GROUP_ID_KEY = "gid";
        public const string ICON_ASSET_ID_KEY = "iad";
        public const string DISPLAY_INDEX_KEY = "di";
        public const string PLATFORM_REWARD_VALUE_KEY = "prv";
        public const string IS_GAME_ACHIEVEMENT_KEY = "iga";

        private string cachedTitleString;
        private string cachedDescriptionString;
        private string cachedGroupId;
        private string cachedIconAssetId;
        private int cachedDisplayIndex;
        private int cachedPlatformAchievementRewardValue;
        private bool cachedIsGameAchievement;

        /// <summary>
        /// The member list starts empty, so AchievementDefs and SortAchievements work before any
        /// achievement is added.
        /// </summary>
        private List<AchievementDef> achievementDefs = new List<AchievementDef>();

        public AchievementGroupDef(string id)
            : base(id)
        {
            fullConfigPath = "achievementgroups." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            cachedTitleString = Config.Opt<string>(TITLE_STRING_KEY);
            cachedDescriptionString = Config.Opt<string>(DESCRIPTION_STRING_KEY);
            cachedGroupId = Config.Opt<string>(GROUP_ID_KEY);
            cachedIconAssetId = Config.Opt<string>(ICON_ASSET_ID_KEY);
            cachedDisplayIndex = Config.Opt<int>(DISPLAY_INDEX_KEY);
            cachedPlatformAchievementRewardValue = Config.Opt<int>(PLATFORM_REWARD_VALUE_KEY);
            // Only the game-achievement flag has an explicit default, true, so a group counts as a
            // game achievement unless its config says otherwise.
            cachedIsGameAchievement = Config.Opt<bool>(IS_GAME_ACHIEVEMENT_KEY, true);
        }

        public void SortAchievements()
        {
            // Sorts in place by ascending Tier, so tiers 3, 1, 2 become 1, 2, 3. List.Sort is not
            // stable, so achievements that share a tier may change places.
            achievementDefs.Sort((AchievementDef a, AchievementDef b) =>
            {
                return a.Tier.CompareTo(b.Tier);
            });
        }

        public string TitleString
        {
            get
            {
                return cachedTitleString;
            }
        }

        public string DescriptionString
        {
            get
            {
                return cachedDescriptionString;
            }
        }

        public string GroupId
        {
            get
            {
                return cachedGroupId;
            }
        }

        public string IconAssetId
        {
            get
            {
                return cachedIconAssetId;
            }
        }

        public int DisplayIndex
        {
            get
            {
                return cachedDisplayIndex;
            }
        }

        public int PlatformAchievementRewardValue
        {
            get
            {
                return cachedPlatformAchievementRewardValue;
            }
        }

        public List<AchievementDef> AchievementDefs
        {
            get
            {
                return achievementDefs;
            }

            // Replacing the list discards any sort done on the previous one, so call
            // SortAchievements again if tier order is needed.
            set
            {
                achievementDefs = value;
            }
        }

        public bool IsGameAchievement
        {
            get
            {
                return cachedIsGameAchievement;
            }
        }
    }
}
