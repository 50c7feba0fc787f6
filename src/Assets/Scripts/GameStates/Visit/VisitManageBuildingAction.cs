/*
 * Base action for managing a selected building during a visit. On entry it reads the building from
 * state data, optionally focuses the camera on it and marks it selected; on exit it deselects it.
 * Clicks and holds end the action, and a drag hands control to a VisitDragCameraAction.
 */
using UnityEngine;

using Core;

using gs.tween;

using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;

namespace Kitty.GameStates.Visit
{
    public class VisitManageBuildingAction : VisitBaseAction
    {
        public RaycastHit SelectionRaycast { get; set; }

        protected BaseBuilding building;
        protected virtual bool ShouldJiggle
        {
            get { return false; }
        }

        protected bool focusCameraOnBuilding = true;

        public VisitManageBuildingAction()
        {
	        // These are defaults that subclasses may change before calling base.OnEnter.
	        handlesBuildingSelection = false;
            handlesWorldDrag = true;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            building = stateData.Get<BaseBuilding>("building");

            // State data overrides the field only when the key is present, so a value a subclass
            // set beforehand survives otherwise.
            if (stateData.ContainsKey("focusCameraOnBuilding"))
            {
                focusCameraOnBuilding = stateData.Get<bool>("focusCameraOnBuilding");
            }

            TryFocusOnBuilding();

            building.Selected();
        }

        protected virtual void TryFocusOnBuilding()
        {
            if (focusCameraOnBuilding)
            {
                WorldCamera.ActiveInstance.FocusOnTarget(building.transform.position);
            }
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
        {
            if (!handlesInput)
            {
                return;
            }

            // The switch is on the event type inside inputEventInfo, not on the inputEvent
            // argument.
            switch (inputEventInfo.EventType)
            {
                case InputEvents.Clicked:
                case InputEvents.Hold:
                    {
                        Complete();
                        break;
                    }
                default:
                    base.OnInputEvent(inputEvent, inputEventInfo);
                    break;
            }
        }

        public override bool TryHandleDragBegin(InputManager.InputEventInfo inputEventInfo)
        {
            if (handlesWorldDrag)
            {
                PropertyContainer data = new PropertyContainer();
                // The drag starts from the pointer position with a zero camera anchor.
                data.Add("inputAnchor", inputEventInfo.Position);
                data.Add("cameraAnchor", Vector3.zero);

                stateMachine.ChangeState(new VisitDragCameraAction(inputEventInfo), data, false);
                return true;
            }

            return base.TryHandleDragBegin(inputEventInfo);
        }

        public override void OnExit()
        {
            base.OnExit();

            building.Deselected();
        }
    }
}
