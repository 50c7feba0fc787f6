using Core;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Actions {
    /**
         * Handles navigating a kitten to a random location. Once the random location is reached, the kitten's state will be changed to KittenIdleAction.
         */

    public class KittenWanderAction : KittenBaseAction, IEventHandler {
        /// <summary>
        /// Destinations closer than this to the kitten, in world units, are rejected and another
        /// random grid is tried.
        /// </summary>
        private const int MIN_WANDERING_DISTANCE = 3;
        /// <summary>
        /// Upper bound on rejected picks. After ten misses the search gives up and no path is
        /// started.
        /// </summary>
        private const int MAX_NUM_DESTINATION_CHECKS = 10;
        private const float MIN_WANDERING_SPEED = 0.8f;
        private const float MAX_WANDERING_SPEED = 1.2f;

        // The current destination
        private Transform navigationTarget;

        public override void OnEnter() {
            base.OnEnter();

            // Slow down speed
            Owner.AINavAgent.Speed = MIN_WANDERING_SPEED;

            StartNavigation();
        }

        public override void OnExit() {
            base.OnExit();
            StopNavigation();
        }

        public override void Dispose() {
            StopNavigation();
        }

        public override void Suspend() {
            base.Suspend();
            StopNavigation();
        }

        public override void Resume() {
            base.Resume();
            StartNavigation();
        }

        private void StartNavigation() {
            // Subscribed on both enter and resume. StopNavigation removes it on exit, suspend and
            // dispose, so the two always come in pairs.
            GlobalEventDispatcher.Subscribe("PLACEABLE_POSITION_CHANGED", this);

            Owner.AINavAgent.OnNoPathAvailableCallback = OnNavigationPathInvalid;
            Owner.AINavAgent.OnTargetReachedCallback = OnNavigatedToDestination;

            // Start the kitten walking
            Owner.PlayAnimation("walk");

            NavigateToRandomPosition();
        }

        private void StopNavigation() {
            // Unsubscribing comes before the null check, so the listener is removed even when the
            // owner or its agent is already gone.
            GlobalEventDispatcher.Unsubscribe("PLACEABLE_POSITION_CHANGED", this);

            // Check for null, now that it can happen on exit.
            if (Owner == null || Owner.AINavAgent == null) {
                return;
            }
            Owner.AINavAgent.CancelPathing();
            Owner.AINavAgent.OnNoPathAvailableCallback = null;
            Owner.AINavAgent.OnTargetReachedCallback = null;
        }

        private void NavigateToRandomPosition() {
            // Figure out a target destination for the kitten to go into.
            Vector3 destination;

            // When no destination is found, no path starts and neither callback fires. The walk
            // animation keeps playing until a placeable moves or the state changes.
            if (FindRandomDestination(out destination)) {
                // Update navigation target
                Owner.AINavAgent.TargetPosition = destination;
                Owner.AINavAgent.StartPathing();
            }
        }

        private void OnNavigatedToDestination() {
            // Both reaching the target and having no path end in the idle action.
            Owner.StateMachine.ChangeState(new KittenIdleAction());
        }

        private void OnNavigationPathInvalid() {
            Owner.StateMachine.ChangeState(new KittenIdleAction());
        }

        private bool FindRandomDestination(out Vector3 targetDestination) {
            int destinationChecks = 0;
            bool foundDestination = false;

            targetDestination = Vector3.zero;

            // Loop until we find a destination, or have reached the max number of destination
            // checks that we are willing to make.
            do {
                // The do-while samples at least one grid. A null grid stops the search at once
                // with no destination. On failure targetDestination may still hold the last
                // rejected position, so only the return value counts.
                Grid grid = WorldManager.CurrentWorld.GetRandomGrid();

                if (grid == null) {
                    break;
                }

                // Grab a random walkable position.
                targetDestination = grid.GetRandomWalkablePosition();

                // Enforce a minimum distance restriction on wandering.
                if (Vector3.Distance(targetDestination, Owner.transform.position) >= MIN_WANDERING_DISTANCE) {
                    foundDestination = true;
                    break;
                }

                destinationChecks++;
            } while (destinationChecks < MAX_NUM_DESTINATION_CHECKS && !foundDestination);

            return foundDestination;
        }

        public void HandleEvent(string eventType, object eventData) {
            switch (eventType) {
                case "PLACEABLE_POSITION_CHANGED":
                    {
                        // Whenever a object moves in the world, we want to redetermine where the kitty is wondering towards
                        Owner.AINavAgent.CancelPathing();
                        NavigateToRandomPosition();
                    } break;
            }
        }
    }
}
