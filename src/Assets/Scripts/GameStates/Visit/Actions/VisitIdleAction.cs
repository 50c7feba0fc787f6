/*
 * Idle visit action: before base setup it turns on building selection, world drag and world zoom.
 * When suspended it records the camera distance, and on resume it tweens back to that distance
 * unless the action just left was a camera drag or the visit intro.
 */
using Core;

using gs.tween;

using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;

namespace Kitty.GameStates.Visit.Actions
{
    public class VisitIdleAction : VisitBaseAction
    {
        /// <summary>
        /// Stays zero until the first Suspend.
        /// </summary>
        private float previousZoomLevel = 0;

        public VisitIdleAction()
        {
        }

        public override void OnEnter()
        {
            handlesBuildingSelection = true;
            handlesWorldDrag = true;
            handlesWorldZoom = true;

            base.OnEnter();
        }

        public override void Resume()
        {
            base.Resume();

            if (!(Owner.ActionStateMachine.LastStateType == typeof(VisitDragCameraAction) || Owner.ActionStateMachine.LastStateType == typeof(VisitIntroAction)))
            {
                WorldCamera.ActiveInstance.SetCameraDistance(previousZoomLevel, WorldCamera.ActiveInstance.MaxFocusTweenDuration, true);
            }
        }

        public override void Suspend()
        {
            base.Suspend();

            previousZoomLevel = WorldCamera.ActiveInstance.Distance;
        }
    }
}
