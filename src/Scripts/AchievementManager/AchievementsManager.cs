using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using gs.log;
using gs.quest;
using Core;
using Kitty.Services;
using Kitty.UI.Toaster;
using Kitty.Utils;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Actions;

namespace Kitty.Managers
{
    /// <summary>
    /// This class has all the logic to handle the achievements.
    /// </summary>
    public static class AchievementsManager
    {
        /// <summary>
        /// The maximum percentage of completion (100 is 100 percent).
        /// </summary>
        private const double COMPLETION_MAX_PERCENTAGE = 100;

        /// <summary>
        /// The quest key to require to be able to check other quests with alerts and toasters.
        /// </summary>
        private const string ALERTS_REQUIRED_QUEST_KEY = "quest-required-to-show-achievement-alerts-and-toasters";

        /// <summary>
        /// The reference of the quest manager.
        /// </summary>
        private static DefaultQuestManager questManager;

        /// <summary>
        /// The reference of the logger.
        /// </summary>
        private static readonly Logger logger = LoggerFactory.GetLogger("Kitty.Managers.AchievementsManager");

        /// <summary>
        /// Event triggered when an achievement becomes able to be completed.
        /// </summary>
        public static System.Action<DataModel.AchievementDef> AchievementAbleToBeCompletedEvent;

        private static Dictionary<string, DataModel.AchievementGroupDef> achievementGroupsDefMap;
        private static Dictionary<string, DataModel.AchievementDef> achievementsDefMap;
        private static Dictionary<string, double> platformAchievementCompletionPercentages;

        /// <summary>
        /// Load the definitions of all achievements.
        /// </summary>
        public static void LoadDefs()
        {
            // The cast throws if the quest manager is any other implementation. Begin and End rely
            // on this field.
            questManager = (DefaultQuestManager)gs.GS.Api.QuestManager;

            // Maps are nulled first, so if loading throws partway, the getters that check for null
            // report no achievements instead of stale ones.
            ClearMaps();

            var groups = Data.Get<IDictionary<string, object>>(KittyDataManager.Config, "achievementgroups");

            achievementGroupsDefMap = new Dictionary<string, DataModel.AchievementGroupDef>(groups.Keys.Count);

            foreach (string groupId in groups.Keys)
            {
                if (achievementGroupsDefMap.ContainsKey(groupId))
                {
                    logger.Error($"Duplicate achievement group '{groupId}' found. Check achievement.xlsx for dupes.");
                    continue;
                }

                var groupDef = new DataModel.AchievementGroupDef(groupId);
                achievementGroupsDefMap.Add(groupId, groupDef);
            }
            var achievements = Data.Get<IDictionary<string, object>>(KittyDataManager.Config, "__gs.quests");

            achievementsDefMap = new Dictionary<string, DataModel.AchievementDef>(achievements.Keys.Count);

            foreach (string achievementId in achievements.Keys)
            {
                IDictionary<string, object> achievement = Data.Opt<IDictionary<string, object>>(achievements, achievementId, null);
                if (achievement == null)
                {
                    logger.Error("Achievement with key '{0}' is malformed!", achievementId);
                    continue;
                }
                // The quest table holds more than achievements. Only entries whose
                // overridequesttype is exactly "achievement" are kept, and an entry with no type
                // is skipped.
                string type = Data.Opt<string>(achievement, "overridequesttype", null);
                if (type != "achievement")
                {
                    continue;
                }
                if (achievementsDefMap.ContainsKey(achievementId))
                {
                    logger.Error($"Duplicate achievement '{achievementId}' found. Check achievements.xlsx for dupes.");
                    continue;
                }

                var achievementDef = new DataModel.AchievementDef(achievementId);
                // An achievement whose group id matches no loaded group is left out of both the
                // map and every group.
                var groupDef = achievementGroupsDefMap.Values.FirstOrDefault(group => group.GroupId == achievementDef.GroupId);
                if (groupDef == null)
                {
                    logger.Error($"achievement '{achievementId}' has a non-existent group id. Check achievements.xlsx for typos.");
                    continue;
                }

                achievementDef.Group = groupDef;

                achievementsDefMap.Add(achievementId, achievementDef);
                groupDef.AchievementDefs.Add(achievementDef);
            }

            Dictionary<string, DataModel.AchievementGroupDef>.ValueCollection achievementGroupValues = achievementGroupsDefMap.Values;
            // Each group is sorted once, after every achievement has been attached to its group.
            achievementGroupValues.ForEach((group) => group.SortAchievements());

            // This must come after achievementsDefMap is filled, since PlatformAchievementDefs
            // reads it. Because the cache starts empty, every platform achievement with progress
            // is reported again on the next checks run.
            platformAchievementCompletionPercentages = new Dictionary<string, double>(PlatformAchievementDefs.Count());
        }

        /// <summary>
        /// Gets a list of achievement ids.
        /// </summary>
        /// <returns>A list of the achievement ids.</returns>
        public static IEnumerable<string> GetAchievementIds()
        {
            if (achievementsDefMap == null)
            {
                return new List<string>();
            }

            // This is the live key view of the current map. A later LoadDefs builds a new map, so
            // a result held from before keeps the old ids.
            return achievementsDefMap.Keys;
        }

        /// <summary>
        /// Gets a list of achievement ids that are not completed yet.
        /// Only checks these achievements.
        /// </summary>
        /// <returns>A list of the achievement ids.</returns>
        public static IEnumerable<string> GetWhitelist()
        {
            if (achievementsDefMap == null)
            {
                return new List<string>();
            }

            // Lazy: completion is checked when the result is enumerated, not when this method
            // returns.
            return achievementsDefMap.Keys.Where(a => !KittyQuestManager.IsQuestCompleted(a));
        }

        public static void Dispose()
        {
            End();
        }

        /// <summary>
        /// Begin the achievements and register the events
        /// </summary>
        public static void Begin()
        {
            // LoadDefs must run first; with a null map this throws.
            foreach (string achievementId in achievementsDefMap.Keys)
            {
                if (KittyQuestManager.IsQuestLocked(achievementId))
                {
                    KittyQuestManager.SetQuestState(achievementId, (int)GSEnum.QuestState.ACTIVE);
                    questManager.ActivateQuest(achievementId);
                }
            }

            // Handlers are attached after the activation loop. Each call adds another
            // subscription, so Begin and End must be paired to avoid handling events twice.
            questManager.OnQuestStateChanged += OnAchievementStateChangedInternal;
            KittyQuestManager.OnChecksRun += OnQuestChecksRun;
            KittyQuestManager.OnQuestStateChanged += OnQuestStateChanged;
        }

        /// <summary>
        /// End the achievements events
        /// </summary>
        public static void End()
        {

            // questManager stays null until LoadDefs runs, and End can be reached through Dispose
            // before that. Removing a handler that was never added does nothing.
            if (questManager != null)
            {
                questManager.OnQuestStateChanged -= OnAchievementStateChangedInternal;
            }
            KittyQuestManager.OnChecksRun -= OnQuestChecksRun;
            KittyQuestManager.OnQuestStateChanged -= OnQuestStateChanged;
        }

        /// <summary>
        /// Clears all loaded defs.
        /// </summary>
        private static void ClearMaps()
        {
            achievementGroupsDefMap = null;
            achievementsDefMap = null;
            platformAchievementCompletionPercentages = null;
        }

        /// <summary>
        /// Load the saved completion percentages for platform achievements.
        /// When the quest checks went through and a new completion percentage is found, report it to the game services.
        /// 
        /// Note: This function is only for platform achievements.Don't need to check every achievement.
        /// Facebook acievements doesn't need to be tracked here either.
        /// </summary>
        private static void OnQuestChecksRun()
        {
            foreach (DataModel.AchievementDef def in PlatformAchievementDefs)
            {
                // Achievements that can complete or are done get their 100 percent report from
                // OnAchievementStateChangedInternal, so they are skipped here.
                if (KittyQuestManager.IsQuestAbleToComplete(def.Id) ||
                    KittyQuestManager.IsQuestCompleted(def.Id))
                {
                    continue;
                }
                
                bool updateCompletionPercent = false;
                // The quest fraction becomes a percentage; for example, 0.35 gives 35.
                double percent = KittyQuestManager.GetQuestCompletionPercentage(def) * COMPLETION_MAX_PERCENTAGE;
                
                // Nothing is reported until there is some progress.
                if (percent == 0)
                {
                    continue;
                }

                // Values are compared exactly, so any change, however small, is reported. This
                // assumes LoadDefs has created the cache.
                if (platformAchievementCompletionPercentages.ContainsKey(def.Id))
                {
                    //if percentages are different
                    if (percent != platformAchievementCompletionPercentages[def.Id])
                    {
                        updateCompletionPercent = true;
                    }
                }
                else
                {
                    //otherwise update the completion percentage (per Android first timer).
                    updateCompletionPercent = true;
                }

                if (updateCompletionPercent)
                {
                    // The report is started without waiting, and the cached value is updated
                    // whether or not it succeeds. A failed report is therefore not sent again
                    // until the percentage changes.
                    KittyServices.GameServices.ReportAchievementProgress(def.Id, percent).StartTask();
                    platformAchievementCompletionPercentages[def.Id] = percent;
                }

            }
        }

        /// <summary>
        /// OnQuestStateChanged event handler for the quest/achievement manager.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnQuestStateChanged(object sender, System.EventArgs e)
        {
            // The direct cast throws for any other EventArgs type; the null check only covers a
            // null argument.
            QuestEventArgs questEvent = (QuestEventArgs)e;
            if (questEvent == null)
            {
                return;
            }

            //if the quest is completed, evaluate the cats enumeration
            if (KittyQuestManager.IsQuestCompleted(questEvent.Id))
            {
                // This runs for any completed quest, not only achievements.
                AchievementEvaluationManager.EvaluateCatsUnlocked();
            }
        }

        /// <summary>
        /// OnQuestStateChanged event handler for the quest/achievement manager.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event arguments.</param>
        public static void OnAchievementStateChangedInternal(object sender, System.EventArgs e)
        {
            QuestEventArgs args = (QuestEventArgs)e;
            string questId = args.Id;

            // State changes of quests that are not achievements are ignored. This assumes LoadDefs
            // has run.
            if (!achievementsDefMap.ContainsKey(questId))
            {
                return;
            }

            if (KittyQuestManager.IsQuestAbleToComplete(questId))
            {
                var achievementDefinition = GetAchievementDef(questId);

                if (achievementDefinition != null && achievementDefinition.IsPlatformAchievement)
                {
                    // Platforms receive a full 100 percent as soon as the achievement is able to
                    // complete, before it is collected.
                    KittyServices.GameServices.ReportAchievementProgress(questId, COMPLETION_MAX_PERCENTAGE).StartTask();
                }

                if (AchievementAbleToBeCompletedEvent != null)
                {
                    AchievementAbleToBeCompletedEvent(achievementDefinition);
                }

                // Only achievements in game groups show a toaster, and only once the gating quest
                // is completed.
                if (achievementDefinition.Group.IsGameAchievement)
                {
                    if (ShouldShowAlertsAndToasters() == true)
                    {
                        PropertyContainer properties = new PropertyContainer();
                        // LoadDefs adds each def to the same group it assigns to
                        // achievementDefinition.Group, so this finds that group.
                        var groupDef = GetGroupDefFromAchievementDef(achievementDefinition);
                        properties.Add("icon_asset_id", groupDef.IconAssetId);
                        // {VALUE} is filled with the target of the first completion requirement,
                        // so a game achievement needs at least one requirement.
                        properties.Add("body_loc_id", LocalizationUtils.Get(groupDef.DescriptionString,   //string id/loc id/key in achievements.xlsx
                           new Dictionary<string, string>
                        {
                            { "{VALUE}", achievementDefinition.CompletionReqList[0].Target.ToString() }
                        }));
                        // The game state and popup queue are checked when the toaster is tapped,
                        // not when it is shown. Outside the world state, or while popups are
                        // queued, tapping does nothing.
                        System.Action action = new System.Action(() =>
                        {
                            if(Kitty.GameStates.KittyGameStateController.Instance.CurrentState as WorldState != null && PopupManager.Queue.GetQueueCount() == 0)
                            {
                                PropertyContainer treasureRoomContainer = new PropertyContainer();
                                treasureRoomContainer.Add("building", BuildingManager.TownHallBuilding);
                                (Kitty.GameStates.KittyGameStateController.Instance.CurrentState as WorldState).ActionStateMachine.HandleChangeAction(new ManageTownHallBuildingAction(), treasureRoomContainer);
                            }
                        });
                        properties.Add("on_tap_callback", action);
                        ToasterManager.Instance.ShowToaster(ToasterTypes.ACHIEVEMENT, properties);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the achievement definition from the achievement definitions map
        /// </summary>
        /// <param name="id">id of the achievement to fetch</param>
        /// <returns>AchievementDef of passed in achievement key</returns>
        public static DataModel.AchievementDef GetAchievementDef(string id)
        {
            // This is a linear scan by Id. It returns null for an unknown id and throws before
            // LoadDefs.
            return AchievementsDefMap.Values.FirstOrDefault(achievementDef => achievementDef.Id == id);
        }

        /// <summary>
        /// Returns a list of game achievement groups.
        /// </summary>
        public static List<DataModel.AchievementGroupDef> InGameAchievementGroups
        {
            // A new list is built on every read.
            get { return achievementGroupsDefMap.Values.Where(x => x.IsGameAchievement).ToList(); }
        }

        /// <summary>
        /// Gets the map of achievement definitions
        /// </summary>
        public static Dictionary<string, DataModel.AchievementDef> AchievementsDefMap
        {
            get { return achievementsDefMap; }
        }

        /// <summary>
        /// Gets definitions of achievements that are also a platform achievement (android, facebook, ios)
        /// </summary>
        public static IEnumerable<DataModel.AchievementDef> PlatformAchievementDefs
        {
            get
            {
                // Lazy: the current map is filtered again each time this is enumerated.
                return AchievementsDefMap.Values.Where(def => def.IsPlatformAchievement);
            }
        }

        /// <summary>
        /// Find the AchievementGroupDef that is associated with the given achievementDef
        /// </summary>
        /// <param name="achievementDef">the achievemnt def for which to find the group def</param>
        /// <returns>Return the group definition for the group that the achivement belongs to</returns>
        public static DataModel.AchievementGroupDef GetGroupDefFromAchievementDef(DataModel.AchievementDef achievementDef)
        {
            foreach (DataModel.AchievementGroupDef groupDef in achievementGroupsDefMap.Values )
            {
                if (groupDef.AchievementDefs.Contains( achievementDef ))
                {
                    return groupDef;
                }
            }

            // LoadDefs puts every def in AchievementsDefMap into a group, so null means the def
            // was not one of them.
            return null;
        }

        /// <summary>
        /// Gets the number of achievements ready to be collected
        /// </summary>
        /// <returns>The number of completed in-game achievements.</returns>
        public static int GetNumberOfCollectableAchievements()
        {
            int ret = 0;
            foreach ( DataModel.AchievementGroupDef groupDef in InGameAchievementGroups )
            {
                foreach ( DataModel.AchievementDef def in groupDef.AchievementDefs)
                {
                    // Only the stored COMPLETED state is counted; being able to complete is not
                    // enough.
                    if (KittyQuestManager.GetQuestState(def.Id) == (int)GSEnum.QuestState.COMPLETED)
                    {
                        ret++;
                    }
                }
            }

            return ret;
        }

        public static bool ShouldShowAlertsAndToasters()
        {
            // The gating quest id comes from globals. Until that quest is completed, no
            // achievement toasters appear.
            string id = GlobalsManager.Get<string>(ALERTS_REQUIRED_QUEST_KEY);
            return KittyQuestManager.IsQuestCompleted( id );
        }
    }
}
