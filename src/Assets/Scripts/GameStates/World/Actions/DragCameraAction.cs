/*
 * Lets a drag gesture move the world camera as a pushed action. The DragBegin event that starts it
 * goes to a CameraDragHelper at construction, later input events and frame updates are forwarded
 * to the same helper, and the action ends when the helper raises Completed.
 */
using Core;
using Core.Extensions;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Actions{
    /// <summary>
    /// Moves the game camera the desired distance when a drag event is pushed... then returns on completion
    /// </summary>
    public class DragCameraAction : BaseAction {

        private CameraDragHelper helper;

        public DragCameraAction(InputManager.InputEventInfo eventInfo) {
            this.helper = new CameraDragHelper();
            // Complete is called nowhere else in this class, so the action ends only when the
            // helper reports completion.
            this.helper.Completed += (sender, e) => 
            {
                this.Complete();
            };

            this.helper.AddInputEvent(InputEvents.DragBegin, eventInfo);
        }

        public override void OnEnter() 
        {
            base.OnEnter();

            // Zoom input is claimed while the drag runs.
            this.handlesWorldZoom = true;
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            this.helper.Update(elapsed);
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo eventInfo)
        {
            base.OnInputEvent(inputEvent, eventInfo);

            this.helper.AddInputEvent(inputEvent, eventInfo);
        }
    }
}
