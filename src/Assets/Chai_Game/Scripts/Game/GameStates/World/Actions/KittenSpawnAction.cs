using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Actions {
    /**
         * Action for spawning kittens in random locations.
         * 
         */

    public class KittenSpawnAction : KittenBaseAction {

        public override void OnEnter() {
            base.OnEnter();

            // Position before changing to the new action
            PositionRandomly();

            // The kitten is placed before the state change, so wandering measures its minimum
            // distance from the new spot. If no walkable grid is found, the kitten stays where it
            // is.
            Owner.StateMachine.ChangeState(new KittenWanderAction());
        }

        private void PositionRandomly() {
            Grid grid = WorldManager.CurrentWorld.GetRandomWalkableGrid();

            if (grid != null) {
                // Randomly position the kitten within the grid.
                Owner.transform.position = grid.GetRandomWalkablePosition();
            }
        }
    }
}
