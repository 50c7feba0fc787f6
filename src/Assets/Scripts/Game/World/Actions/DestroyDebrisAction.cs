/*
 * Removes a debris building once its clearing has been confirmed. OnEnter marks the building
 * destroyed, disables its box collider and shadows, moves any characters out of it and takes its
 * placeable off the grid. It then starts one of two removal paths: a "Destroy" animator action
 * watched through the global ANIMATOR_STATE_EXITED event, or the building's doobrisController with
 * a callback. Both paths end in OnDebrisClearComplete, which destroys the placeable, refreshes the
 * grid graph over the freed area and dispatches DEBRIS_CLEARED_EVENT. The action completes itself
 * at the end of OnEnter, before the animation or clear has finished.
 */
using Core;
using Kitty.Events;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Tracking;
using LostPolygon.SwiftShadows;
using System.Linq;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
    /// <summary>
    /// Debris destruction/clearing action
    /// </summary>
    public class DestroyDebrisAction : BaseAction, IEventHandler
    {
        /// <summary>
        /// Compared with the name of the animator state that exited; the action sent to the
        /// placeable is "Destroy".
        /// </summary>
        private const string ANIMATOR_DESTROY_STATE = "destroy";

        protected DebrisBuilding building;

        public DestroyDebrisAction()
        {

        }

        public override void OnEnter()
        {
            base.OnEnter();

            this.building = stateData.Get<DebrisBuilding>("building");

            // Set first, so ManageDebrisBuildingAction completes straight away if this debris is
            // selected again while it is being removed.
            this.building.IsDestroyed = true;
            if (this.building.BoxCollider != null)
            {
                this.building.BoxCollider.enabled = false;
            }

            foreach (SwiftShadow shadow in this.building.GetComponentsInChildren<SwiftShadow>())
            {
                shadow.UnregisterShadow();
                shadow.gameObject.SetActive(false);
            }

            // World position is kept. Destroying a GameObject also destroys its children, so
            // characters left under the building would go with it.
            foreach (Character character in building.GetComponentsInChildren<Character>(true).ToArray())
            {
                // Detach the kitty from the building if they're parented to the building
                character.transform.SetParent(building.transform.parent, true);
            }

            DebrisBuilding buildingModel = building;
            Placeable buildingPlaceable = buildingModel.Placeable;

            if (buildingPlaceable.ParentGrid != null)
            {
                buildingPlaceable.ParentGrid.RemovePlaceable(buildingPlaceable);
            }

            // Without a doobrisController, the animator plays the removal. The subscription stays
            // in place after Complete below, until the matching state exits.
            if (this.building.doobrisController == null)
            {
                GlobalEventDispatcher.Subscribe("ANIMATOR_STATE_EXITED", this);
                this.building.Placeable.SetAnimatorPlaceableAction("Destroy");
            }
            else
            {
                this.building.doobrisController.PlayClear(this.OnDebrisClearComplete);
            }

            ActionTracker.Track("totaldebriscleared", 1, true);
            this.Complete();
        }

        public override void HandleEvent(string eventType, object eventData)
        {
            if (eventType == "ANIMATOR_STATE_EXITED")
            {
                AnimationStateEventArgs stateEventArgs = (AnimationStateEventArgs)eventData;
                OnAnimationStateExit(stateEventArgs.Animator, stateEventArgs.AnimatorStateInfo, stateEventArgs.LayerIndex);
            }

            base.HandleEvent(eventType, eventData);
        }

        private void OnAnimationStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The event is global, so it is filtered to the destroy state of an animator inside
            // this building. The handler unsubscribes before finishing, so the clear runs only
            // once.
            if (stateInfo.IsName(ANIMATOR_DESTROY_STATE) && animator.GetComponentInParent<BaseBuilding>() == this.building)
            {
                GlobalEventDispatcher.Unsubscribe("ANIMATOR_STATE_EXITED", this);

                this.OnDebrisClearComplete();
            }
        }

        private void OnDebrisClearComplete()
        {
            // The grid, cell rect and mesh bounds are read before DestroyPlaceable disposes the
            // placeable. They are then used to refresh the grid graph over the area it occupied.
            Placeable placeable= building.Placeable;
            Grid previousGrid = placeable.ParentGrid;
            Rect cellRect = placeable.CellBounds;
            Bounds meshBounds = placeable.MeshBounds;

            PlaceableManager.DestroyPlaceable(placeable.Id);

            previousGrid.UpdateGridGraph(cellRect, meshBounds);
            GlobalEventDispatcher.DispatchEvent("DEBRIS_CLEARED_EVENT", building);
        }
    }
}
