/*
 * Opens the race start popup through the base menu, then switches its state controller to the
 * requested state, such as RACE_START or HOW_TO_PLAY.
 */
using UnityEngine;
using Kitty.Social;
using Kitty.UI;

namespace Kitty.Social {
    public class RaceStartVH : BaseMenu {

        public const string ASSET_ID = "SocialCompetition_RaceStart";

        public const string RACE_START = "RaceStart";
        public const string HOW_TO_PLAY = "HowToPlay";

        [SerializeField]
        private Kitty.UI.State.UIStateController stateController;

        public void Show(string stateToShow)
        {
            base.Show();

            stateController.ChangeState(stateToShow);
        }
    }
}
