/*
 * Handles camera input while a visitor only looks at the world. A drag start pushes a camera-drag
 * action onto the action state machine, and the mouse wheel changes the active world camera's
 * distance with a short tween.
 */
using Core;
using Kitty.GameStates.World;
using UnityEngine;

namespace Kitty.GameStates.Visit
{
	/// <summary>
	/// Visit view only action.  Manages input to the world.
	/// </summary>
	public class ViewOnlyAction : VisitBaseAction
	{
		/// <summary>
		/// Distance change per unit of horizontal scroll delta.
		/// </summary>
		private float mouseWheelZoomSpeed = .75F;
		private float mouseWheelZoomTweenDuration = .15F;

		public ViewOnlyAction()
		{
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			base.OnInputEvent(inputEvent, inputEventInfo);

			switch (inputEvent)
			{
				case InputEvents.DragBegin:
					// The drag action receives the screen position where the drag began as its
					// input anchor, with a zero camera anchor.
					stateMachine.PushState(new VisitDragCameraAction(inputEventInfo),
						new PropertyContainer(
							"inputAnchor", inputEventInfo.Position,
							"cameraAnchor", Vector3.zero
						)
					);
					break;
				case InputEvents.MouseScroll:
					// Delta.x is used as the wheel amount; for example a delta of 2 adds 2 × 0.75
					// = 1.5 to the current distance, tweened over 0.15 seconds.
					WorldCamera.ActiveInstance.SetCameraDistance(WorldCamera.ActiveInstance.Distance + (inputEventInfo.Delta.x * mouseWheelZoomSpeed), mouseWheelZoomTweenDuration);
					break;
			}
		}
	}
}
