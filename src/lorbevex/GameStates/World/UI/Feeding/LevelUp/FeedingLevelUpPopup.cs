using System;
using System.Collections;
using TMPro;
using UnityEngine;
using Kitty.GameStates.World.Buildings;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.Utils;
using Data = gs.data.Data;

namespace Kitty.GameStates.World.UI.Feeding.LevelUp
{
    /// <summary>
    /// A short-lived popup that notifies the player of a new level bonus development, and the percentage chance that has definitely been bestowed
    /// upon the building they selected for upgrading.
    /// </summary>
    public class FeedingLevelUpPopup : BaseMenu
    {
        public const string ASSET_ID = "FeedingLevelUpPopup";

        private const string DESCRIPTION_LOC_KEY = "Feeding_LevelUp_Bonus";

        private const string STATE_DEFAULT = "Default";
        private const string STATE_MAX = "Max";

        /// <summary>
        /// The new level of the feeding bonus.
        /// </summary>
        [SerializeField] private TextMeshPro levelText;

        /// <summary>
        /// A textual representation of the changes, and how it applies to the recently-updated
        /// building.
        /// </summary>
        [SerializeField] private TextMeshPro descriptionText;

        [SerializeField] private UIStateController stateController;
        
        /// <summary>
        /// After this many seconds, the popup will automatically hide. There is no need to wait for the entire popup
        /// menu transition to complete.
        /// </summary>
        [SerializeField] private float autoCloseDelaySeconds = 5f;

        /// <summary>
        /// Lets the FeedingView know when the user has finished with this popup, so the mastery level
        /// can be increased.
        /// </summary>
        public event EventHandler Completed = delegate { };

        /// <summary>
        /// A helper shortcut method to quickly view the feeding bonus menu.
        /// </summary>
        /// <param name="level"> The new level of the feeding bonus. </param>
        /// <param name="percentChance"> What percentage chance will be gained alongside the new level. </param>
        /// <param name="buildingDisplayNameId"> The display name id of the building for which the new bonus level has been achieved. </param>
        public static void Display(int level, bool max, int percentChance, string buildingDisplayNameId, Action onCompleted)
        {
            WorldViewerUI.Instance.LoadAndShow<FeedingLevelUpPopup>(
                ASSET_ID,
                (menu, complete) =>
                {
                    // Completed is raised by the callback given to base.Init, which lets
                    // LoadAndShow finish and then run onCompleted.
                    menu.Completed += (_, __) => { complete(); };
                    menu.Init(level, max, percentChance, buildingDisplayNameId);
                },
                _ => onCompleted());
        }

        public void Init(int level, bool max, int percentChance, string buildingDisplayNameId)
        {
            base.Init(() => Completed(this, EventArgs.Empty));

            // When max is true, level is ignored and the localized "max" is shown instead.
            stateController.ChangeState(max == false ? STATE_DEFAULT : STATE_MAX);
            levelText.text = (max == false ? level.ToString() : LocalizationUtils.Get("max"));
            descriptionText.text = LocalizationUtils.Get(
                DESCRIPTION_LOC_KEY,
                 Data.Obj(
                        "{CHANCE}", percentChance.ToString(),
                        "{BUILDING}", LocalizationUtils.Get(buildingDisplayNameId)));
        }

        public void OnClick()
        {
            TryHide();
        }

        public override void OnMenuShown()
        {
            // The timer starts when the menu is shown, not in Init, so the transition-in time does
            // not count toward the delay.
            StartCoroutine(AutoHide());

            base.OnMenuShown();
        }

        private IEnumerator AutoHide()
        {
            // Either this timer or a click can trigger TryHide.
            yield return new WaitForSeconds(autoCloseDelaySeconds);

            TryHide();
        }

        // Hide if we can be hidden--i.e., our menu transition is not playing
        private void TryHide()
        {
            // Calls that arrive while MenuTransition is playing are ignored. AutoHide makes only
            // one attempt, so a later click is needed in that case.
            if (MenuTransition == null || MenuTransition.IsPlaying == false)
            {
                Hide();
            }
        }
    }
}
