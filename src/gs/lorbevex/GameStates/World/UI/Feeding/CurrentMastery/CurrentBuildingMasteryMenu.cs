using System;
using TMPro;
using UnityEngine;
using Kitty.Characters;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using Core;
using Kitty.DataModel;

namespace Kitty.GameStates.World.UI.Feeding.BuildingBonus
{
    /// <summary>
    /// Displays a popup representing the current bonus level of a given building.
    /// </summary>
    public class CurrentBuildingBonusMenu : BaseMenu
    {
        /// <summary>
        /// Asset loaded by Display through WorldViewerUI.LoadAndShow.
        /// </summary>
        public const string ASSET_ID = "FeedingPerksUI";

        private const string MASTERY_LEVEL_LOC_KEY = "Feeding-BonusLevel";
        private const string NO_BONUS_LOC_KEY = "Feeding-NoBonusYet";
        private const string PERCENT_CHANCE_LOC_KEY = "feeding-chalkboard-bonus-chance";

        private BaseBuilding building;

        /// <summary>
        /// The current bonus level of the building, or "max" when no further level exists.
        /// </summary>
        [SerializeField] private TextMeshPro levelText;

        /// <summary>
        /// Shown in place of levelText while the bonus level is 0.
        /// </summary>
        [SerializeField] private UI2DSprite levelZeroSprite;

        /// <summary>
        /// The "UPGRADE" button that indicates a new mastery level is available for the selected building.
        /// </summary>
        [SerializeField] private GameObject upgradeAvailableIndicator;

        /// <summary>
        /// The name of the currently selected building, displayed in the left-hand panel entitled "MASTERY LEVEL".
        /// </summary>
        [SerializeField] private TextMeshPro buildingNameText;

        /// <summary>
        /// The description of the current max level of the currently selected building.
        /// </summary>
        [SerializeField] private TextMeshPro masteryLevelText;

        /// <summary>
        /// A textual representation of the current additional chance perk given by the currently selected building, based on its chance level.
        /// </summary>
        [SerializeField] private TextMeshPro percentChanceText;
        
        /// <summary>
        /// Lets the parent know when the user has finished using this menu.
        /// </summary>
        public event EventHandler Completed = delegate { };

        /// <summary>
        /// A helper shortcut method to quickly view the feeding bonus menu.
        /// </summary>
        /// <param name="building"> The building whose current bonus level is displayed. </param>
        /// <param name="onCompleted"> Invoked once the menu has been closed. </param>
        public static void Display(BaseBuilding building, Action onCompleted)
        {
            // The setup callback ties Completed to LoadAndShow's completion. onCompleted is only
            // handed to LoadAndShow as its final callback; this class never calls it itself.
            WorldViewerUI.Instance.LoadAndShow<CurrentBuildingBonusMenu>(
                ASSET_ID,
                (menu, complete) =>
                {
                    menu.Completed += (_, __) => { complete(); };
                    menu.Init(building);
                },
                (_) => { onCompleted(); });
        }

        public void Init(BaseBuilding building)
        {
            // base.Init receives the callback that raises Completed. Refresh must run after
            // building is assigned, because it reads building.Model.
            base.Init(() => Completed(this, EventArgs.Empty));

            this.building = building;

            Refresh();
        }

        public void OnUpgradeButtonClick()
        {
            // Hide runs before the event goes out. The event carries the building Id under
            // "centerOnBuildingId".
            Hide();

            // Tell the FeedingView to scroll to the selected building for the player upon their return
            WorldViewerUI.Instance.DispatchEvent("OnManageFeeding", new PropertyContainer("centerOnBuildingId", building.Id));
        }

        private void Refresh()
        {
            // Computed once, so the same number feeds both levelText and the {LEVEL} token.
            string level = building.Model.BuildingBonusLevel.ToString();

            // Update the current level display
            if (building.Model.BuildingBonusLevel == 0)
            {
                // At level 0 the sprite replaces the number, and the no-bonus text is used instead
                // of the {LEVEL} label.
                levelZeroSprite.gameObject.SetActive(true);
                levelText.gameObject.SetActive(false);
                masteryLevelText.text = LocalizationUtils.Get(NO_BONUS_LOC_KEY);
            }
            else
            {
                levelZeroSprite.gameObject.SetActive(false);
                levelText.gameObject.SetActive(true);

                // With no next bonus def, levelText shows the localized "max", but
                // masteryLevelText still gets the number. For example, level 5 with no level 6
                // shows "max" beside a label built from "5".
                levelText.text = (BuildingBonusManager.FindNextBuildingBonusDef(building) == null ?
                    LocalizationUtils.Get("max") :
                    level);

                // Update the label for the current bonus level
                masteryLevelText.text = LocalizationUtils.Get(
                    MASTERY_LEVEL_LOC_KEY,
                    gs.data.Data.Obj("{LEVEL}", level));
            }

            // Determine whether or not the mastery level can be upgraded, then enable or disable the upgrade indicator accordingly
            upgradeAvailableIndicator.SetActive(BuildingBonusManager.CanAffordNextBuildingBonus(building));

            // Update the name of the currently selected building
            buildingNameText.text = LocalizationUtils.Get(BuildingManager.GetBuildingDef(building.Model.BuildingDefId).DisplayNameId);

            // Update the chance granted by the active production bonus
            BuildingBonusCurveEntryDef activeProductionBonus = BuildingBonusManager.GetActiveBonusOfType(building, "production");
            // With no active production bonus the chance is 0. The cast drops any fraction, so
            // 12.7 displays as 12.
            int percentChance = (activeProductionBonus == null ? 0 : (int)activeProductionBonus.BonusValue);
            percentChanceText.text = LocalizationUtils.Get(
                PERCENT_CHANCE_LOC_KEY,
                gs.data.Data.Obj("{CHANCE}", percentChance));
        }
    }
}
