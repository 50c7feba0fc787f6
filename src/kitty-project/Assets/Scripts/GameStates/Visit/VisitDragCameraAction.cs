/*
 * Camera-drag visit action that defers to a CameraDragHelper. The constructor seeds the helper
 * with the DragBegin event that started the drag, each frame update and input event is forwarded
 * to it after base handling, and the action completes when the helper raises Completed.
 */
using Core;


using UnityEngine;

namespace Kitty.GameStates.Visit
{
    public class VisitDragCameraAction : VisitBaseAction
    {
        private CameraDragHelper helper;

        public VisitDragCameraAction(InputManager.InputEventInfo eventInfo)
        {
            helper = new CameraDragHelper();
            helper.Completed += (sender, e) => Complete();
            helper.AddInputEvent(InputEvents.DragBegin, eventInfo);
        }

        public override void OnEnter()
        {
            base.OnEnter();

            handlesWorldZoom = true;
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            helper.Update(elapsed);
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo eventInfo)
        {
            base.OnInputEvent(inputEvent, eventInfo);

            helper.AddInputEvent(inputEvent, eventInfo);
        }
    }
}
