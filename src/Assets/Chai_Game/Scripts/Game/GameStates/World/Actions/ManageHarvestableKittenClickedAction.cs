/*
 * When entered, hands the clicked kitten a HarvestableKittenClickedAction on the kitten's own
 * state machine, then removes itself from the game state machine.
 */
using UnityEngine;

namespace Kitty.GameStates.World.Actions {

    //------------------------------------------------------------------------------

    public class ManageHarvestableKittenClickedAction : BaseManageKittenGameAction {

        //------------------------------------------------------------------------------

        public ManageHarvestableKittenClickedAction(Kitten kitten) : base(kitten) {
        }

        //------------------------------------------------------------------------------

        public override void OnEnter() {
            base.OnEnter();

            kitten.StateMachine.PushState(new HarvestableKittenClickedAction());

            // Popping inside OnEnter means this action never stays on the stack, and control
            // returns to the state beneath it.
            StateMachine.PopState();
        }

        //------------------------------------------------------------------------------

    }

}
