/*
 * Queues the popup whose id is stored under "popupId" in the state data and completes when that
 * popup fires either callback; with no popup id it completes at once.
 */
using Kitty.Managers;
using Kitty.UI.Popup;
using System.Collections.Generic;

namespace Kitty.GameStates.World.Actions {
    public class ShowFireAndForgetPopupAction : BaseAction {
        public ShowFireAndForgetPopupAction() : base() { }
        #region BaseState

        public override void OnEnter() {
            base.OnEnter();

            string popupId;
            if (stateData.TryGet("popupId", out popupId)) {
                // The same callback is passed for both popup outcomes, so either one ends the
                // action.
                PopupManager.Queue.Push(popupId, CompleteCallback, CompleteCallback, stateData);
            }
            else {
                Complete();
            }
        }

        #endregion

        #region Popup callbacks

        private void CompleteCallback(BasePopup popup) {
            Complete();
        }

        #endregion
    }
}
