/*
 * Drives a free debug camera while this action is active. Entering hides the world UI, swaps the
 * world camera for the debug camera and listens for the debug UI's exit event to complete the
 * action; exiting undoes these steps in reverse. Input events become zoom, pan and rotate calls on
 * the debug camera, with pinch zoom checked on every event before its type is handled.
 */
using Core;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
    public class DebugCameraAction : BaseAction
    {
        /// <summary>
        /// Negative multipliers reverse the direction of the raw input before it reaches the
        /// camera.
        /// </summary>
        float pinchZoomModifier = -0.5f;
        float scrollZoomModifier = 10.0f;
        float moveByModifier = -0.1f;
        float rotateByModifier = -0.25f;

        public DebugCameraAction()
        {

        }

        public override void OnEnter()
        {
            base.OnEnter();

            Owner.Container.HideButtons();
            Owner.Container.HideHud(true, true, true);

            WorldCamera.ActiveInstance.gameObject.SetActive(false);
            DebugCamera.ActiveInstance.SetActive(true);
            DebugCamera.ActiveInstance.DebugCameraUI.OnExitDebugCameraEvent += Complete;
        }

        public override void OnExit()
        {
            base.OnExit();

            Owner.Container.ShowHud();

            // Unsubscribing keeps later exit events from calling Complete on this action after it
            // has left.
            DebugCamera.ActiveInstance.DebugCameraUI.OnExitDebugCameraEvent -= Complete;
            DebugCamera.ActiveInstance.SetActive(false);
            WorldCamera.ActiveInstance.gameObject.SetActive(true);
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
        {
            base.OnInputEvent(inputEvent, inputEventInfo);

            if (Input.touchCount >= 2)
            {
                Touch touchZero = Input.touches[0];
                Touch touchOne = Input.touches[1];
                Vector2 touchZeroLastPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOneLastPos = touchOne.position - touchOne.deltaPosition;

                float touchDeltaMag = (touchZeroLastPos - touchOneLastPos).magnitude;
                float currentTouchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                // Positive when the fingers move together, negative when they spread: fingers that
                // were 200 px apart and are now 300 px apart give -100, which times -0.5 zooms by
                // 50.
                float zoomDistance = touchDeltaMag - currentTouchDeltaMag;

                DebugCamera.ActiveInstance.Zoom(zoomDistance * pinchZoomModifier);
            }

            switch (inputEvent)
            {
                case InputEvents.DragUpdate:
                    int currentTouchId = InputManager.Instance.CurrentTouchId;

                    // A touch id of -1, or a single active touch, uses the debug UI's toggle to
                    // choose between panning and rotating; the multi-touch gesture ids get a fixed
                    // rotate or move.
                    if (currentTouchId == -1 || (currentTouchId > -1 && InputManager.Instance.ActiveTouchCount == 1))
                    {
                        if (DebugCamera.ActiveInstance.DebugCameraUI.ShouldDragTranslate)
                        {
                            DebugCamera.ActiveInstance.MoveBy(inputEventInfo.Delta * moveByModifier);
                        }
                        else
                        {
                            DebugCamera.ActiveInstance.RotateBy(inputEventInfo.Delta * rotateByModifier);
                        }
                    }
                    else if (currentTouchId == (int)InputManager.TouchType.Touch2Scale)
                    {
                        DebugCamera.ActiveInstance.RotateBy(inputEventInfo.Delta * rotateByModifier);
                    }                    
                    else if (currentTouchId == (int)InputManager.TouchType.Touch3MoveComanders)
                    {
                        DebugCamera.ActiveInstance.MoveBy(inputEventInfo.Delta * moveByModifier);
                    }                    
                    break;
                case InputEvents.MouseScroll:
                    // Only the x component of the delta carries the scroll amount here.
                    DebugCamera.ActiveInstance.Zoom(inputEventInfo.Delta.x * scrollZoomModifier);
                    break;
            }
        }
    }
}
