using Core;
using UnityEngine.EventSystems;

namespace Kitty.GameStates.World.Actions {
    /// <summary>
    /// Base state where modal UI is displayed, and input is disabled
    /// and base input should be ignored.
    /// </summary>
    public class ModalUiAction : BaseAction {

        //------------------------------------------------------------------------------

        public ModalUiAction() {
        }

        //------------------------------------------------------------------------------

        public override void OnEnter() {
            base.OnEnter();

            // Disable input in this state. It is up to the substates to trigger and input that are relevant.
            handlesInput = false;
        } 

        //------------------------------------------------------------------------------

    }//end class
}

// end namespace
