/*
 * Builds the town hall menu: a city-name header, a scroll list with one achievement entry per
 * in-game achievement group, and a completed-achievements count. Init fills the header, spawns and
 * sorts the list, sets the count, shows the menu, and then subscribes to reward-claimed events so
 * the count stays current. Renaming opens a child dialog and, once it completes, announces a
 * changed name globally and redraws the header. Dispose undoes the subscription and destroys the
 * spawned entries before the base menu is disposed.
 */
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.GameStates.World.UI.Settings;
using Core;
using Kitty.Utils;

namespace Kitty.GameStates.World
{
    public class TownHallBuildingMenu : BaseMenu
    {
        public const string ASSET_ID = "townhallbuildingmenu";

        private const string COUNT_LOC_TAG = "Achievements_Header_Complete";
        /// <summary>
        /// The denominator is the group count times this value, so with 4 groups the header reads
        /// out of 12.
        /// </summary>
        private const int ACHIEVEMENT_COUNT_MULTIPLIER = 3;


        [UnityEngine.SerializeField]
        [UnityEngine.Header("UI Variables")]
        [UnityEngine.Tooltip("Label for player's city name")]
        private TMPro.TextMeshPro cityNameHeaderLabel = null;

        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("UI layout to position name and achievement count")]
        private UILayout headerLayout = null;

        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Label for count of achievements")]
        private TMPro.TextMeshPro achievementsCountLabel = null;

        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Parent for new entires once spawned")]
        private UnityEngine.Transform scrollListContentsTransform = null;

        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Grid to call excecute on once all entires have been spawned")]
        private UIGrid scrollListGrid = null;

        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Template to create entry from")]
        private UnityEngine.GameObject achievementTemplateObject = null;

        /// <summary>
        /// Holds the spawned entries; PopulateAchievementsScrollView replaces it with the sorted
        /// order, and Dispose walks it to destroy them.
        /// </summary>
        private List<AchievementEntyItem> achievementEntries = new List<AchievementEntyItem>();

        public override void Init(System.Action closeCallback)
        {
            base.Init(closeCallback);

            RefreshCityName();
            PopulateAchievementsScrollView();
            RefreshCompletedCount();
            // The menu is shown only after its contents are built and sorted.
            Show();


            // Subscribed last, so a reward claimed during setup does not run the handler before
            // the label exists.
            AchievementEntyItem.AchievementRewardClaimedEvent += HandleAchievementRewardCollected;
        }

        public override void Dispose()
        {
            AchievementEntyItem.AchievementRewardClaimedEvent -= HandleAchievementRewardCollected;

            foreach (var entry in this.achievementEntries)
            {
                if (entry != null)
                {
                    // Each entry is disposed before its GameObject is destroyed; null entries are
                    // skipped.
                    Core.ObjectExtensions.SafeDispose(entry);
                    UnityEngine.Object.Destroy(entry.gameObject);
                }
            }
            this.achievementEntries.Clear();

            // The base menu is disposed only after the entries it parents have been cleaned up.
            base.Dispose();
        }

        public void OnEditNameButtonPressed()
        {
            var changeCityNameUI = ChangeCityNameUI.CreateInstance(this.transform);
            var cityNameParams = new CityNameParams()
            {
                CityName = CityPropertiesManager.CityName,
                MinCityNameLength = CityPropertiesManager.MinCityNameLength,
                MaxCityNameLength = CityPropertiesManager.MaxCityNameLength,
            };

            changeCityNameUI.Show(cityNameParams, false, onComplete: () => {
                // The name change is announced only when the dialog's result differs from the name
                // shown at open, so closing without changes sends no event.
                if (changeCityNameUI.ResultCityName != cityNameParams.CityName)
                {
                    GlobalEventDispatcher.DispatchEvent("CITY_NAME_CHANGED", changeCityNameUI.ResultCityName);
                }

                // Re-applies this menu's own veil-click setting once the child dialog is done.
                EnableCloseOnVeilClick(this.closeOnVeilClick);
                this.RefreshCityName();
            });
        }

        private void RefreshCityName()
        {
            this.cityNameHeaderLabel.text = CityPropertiesManager.CityName;
            // The label is resized to fit the new text before the header layout is repositioned,
            // so the name and count are laid out using the current width.
            this.cityNameHeaderLabel.GetComponent<TextWidgetSizeSetter>().SetWidgetToTextSize();
            this.headerLayout.Reposition();
        }

        private void PopulateAchievementsScrollView()
        {
            foreach (var group in AchievementsManager.InGameAchievementGroups)
            {
                // Clones are made while the template is still active, so they start active; the
                // template itself is hidden once all are made.
                var newEntryObject = UnityEngine.Object.Instantiate(achievementTemplateObject);
                newEntryObject.transform.SetParent(this.scrollListContentsTransform, false);

                var newEntry = newEntryObject.GetComponent<AchievementEntyItem>();
                newEntry.Init(group);
                this.achievementEntries.Add(newEntry);
            }

            achievementTemplateObject.SetActive(false);
            
            List<AchievementEntyItem> claimableEntries = new List<AchievementEntyItem>();
            List<AchievementEntyItem> inProgressEntries = new List<AchievementEntyItem>();
            List<AchievementEntyItem> completeEntries = new List<AchievementEntyItem>();

            foreach (var entry in this.achievementEntries)
            {
                // Entries are grouped by state; one whose state matches none of these cases is
                // left out of the rebuilt list and is not moved.
                switch (entry.state)
                {
                    case AchievementEntyItem.State.ReadyToCollect:
                    {
                        claimableEntries.Add(entry);
                    }
                    break;

                    case AchievementEntyItem.State.InProgress:
                    {
                        inProgressEntries.Add(entry);
                    }
                    break;

                    case AchievementEntyItem.State.Complete:
                    {
                        completeEntries.Add(entry);
                    }
                    break;
                }
            }

            // Each group is ordered by the entry type's own comparison, which List.Sort needs to
            // be defined.
            claimableEntries.Sort();
            inProgressEntries.Sort();
            completeEntries.Sort();

            this.achievementEntries = new List<AchievementEntyItem>();
            this.achievementEntries.AddRange(claimableEntries);
            this.achievementEntries.AddRange(inProgressEntries);
            this.achievementEntries.AddRange(completeEntries);

            // Moving each entry to the end in list order makes the sibling order claimable, then
            // in progress, then complete, which the grid follows on Reposition.
            foreach (var entry in this.achievementEntries)
            {
                entry.transform.SetAsLastSibling();
            }

            this.scrollListGrid.Reposition();
        }

        /// <summary>
        /// Only the count changes here; the list is not re-sorted when a reward is claimed.
        /// </summary>
        private void HandleAchievementRewardCollected(AchievementDef achievDef, AchievementGroupDef groupDef)
        {
            RefreshCompletedCount();
        }

        private void RefreshCompletedCount()
        {
            var totalCount = AchievementsManager.InGameAchievementGroups.Count * ACHIEVEMENT_COUNT_MULTIPLIER;
            var completedCount = 0;

            // Counts every achievement definition across all groups whose quest reward has been
            // collected: 5 collected out of 4 groups fills NUMERATOR with 5 and DENOMINATOR with
            // 12.
            foreach (var group in AchievementsManager.InGameAchievementGroups)
            {
                foreach (var achievDef in group.AchievementDefs)
                {
                    var state = KittyQuestManager.GetQuestState(achievDef.Id);
                    if (state == KittyQuestJSON.KittyQuestState.REWARD_COLLECTED)
                    {
                        completedCount++;
                    }
                }
            }

            this.achievementsCountLabel.text = LocalizationUtils.Get(COUNT_LOC_TAG, new Dictionary<string, string>()
            {
                { "{NUMERATOR}", completedCount.ToString() },
                { "{DENOMINATOR}", totalCount.ToString() }
            });
        }
    }

}
