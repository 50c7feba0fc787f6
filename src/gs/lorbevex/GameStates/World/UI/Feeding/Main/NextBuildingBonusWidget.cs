using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.UI.State;
using Kitty.Utils;
using System;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Feeding.Main
{
    /// <summary>
    /// A widget that displays a description of the next level of bonus available to the player.
    /// </summary>
    public class NextBuildingBonusWidget : MonoBehaviour
    {
        /// <summary>
        /// While displaying the next building "level," this state conveys that information to the player.
        /// </summary>
        private const string STATE_NEXT_LEVEL = "NextLevel";

        /// <summary>
        /// While displaying a building at max "level," this state conveys that information to the player.
        /// </summary>
        private const string STATE_MAX_LEVEL = "MaxLevel";

        /// <summary>
        /// Loc key representing the text here: "+ [P]% Chance for Bonus Gems [&] Bonus Quest Points when feeding {BUILDING}".
        /// </summary>
        private const string BONUS_DESCRIPTION_LOC_KEY = "feeding-sign-bonus-chance";

        [SerializeField] private UIStateController uiStateController = null;
        [SerializeField] private TextMeshPro percentChanceText = null;
        [SerializeField] private TextMeshPro bonusDescriptionText = null;

        /// <summary>
        /// D only accepts integer arguments, hence the int cast in Refresh; 15 renders as "+15%".
        /// </summary>
        [SerializeField] private string percentChanceFormat = "+{0:D}%";

        /// <summary>
        /// Refreshes this widget to display the next level bonus for this building.
        /// </summary>
        public void Refresh(BuildingDef buildingDef, BuildingBonusCurveEntryDef bonusDef, bool maxLevel)
        {
            // buildingDef is needed only on the next-level path, but it is checked on both paths.
            if (buildingDef == null)
            {
                throw new ArgumentNullException("buildingDef");
            }

            // A null bonusDef is allowed and renders as 0%. Any non-production bonus is rejected,
            // even at max level.
            if (bonusDef != null && bonusDef.BonusTypeId != "production")
            {
                throw new ArgumentException("Provided bonus cannot be rendered by NextBuildingBonusWidget", "bonusDef");
            }

            // At max level only the state changes; both text fields keep whatever they last held.
            if (maxLevel)
            {
                uiStateController.ChangeState(STATE_MAX_LEVEL);
            }
            else
            {
                uiStateController.ChangeState(STATE_NEXT_LEVEL);

                percentChanceText.text = string.Format(percentChanceFormat, bonusDef == null ? 0 : (int)bonusDef.BonusValue);

                bonusDescriptionText.text = LocalizationUtils.Get(
                    BONUS_DESCRIPTION_LOC_KEY,
                    gs.data.Data.Obj("{BUILDING}",
                                       LocalizationUtils.Get(buildingDef.DisplayNameId)));
            }
        }
    }
}
