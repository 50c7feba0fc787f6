/*
 * Turns one- and two-finger drags into moves of the active WorldCamera: one touch pans the look-at
 * point and two touches pinch the camera distance. AddInputEvent takes drag begin and end events,
 * adding or removing a touch id (at most two are kept) and resampling the screen centroid and
 * pinch distance. Update, called each frame, applies the change between the last two samples and
 * builds up dragVelocity or pinchVelocity with friction. When the last touch lifts, Fling either
 * snaps the camera back into bounds or glides it along the leftover drag velocity, and then
 * Completed is raised.
 */
using Core;
using Kitty.GameStates.World;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.GameStates
{
	public class CameraDragHelper
	{
		/// <summary>
		/// Fling's projection loop uses the same count of ten steps as a literal.
		/// </summary>
		public const int MAX_FLING_STEPS = 10;

		/// <summary>
		/// Centroid from the sample before the latest one; UpdateDrag shifts the current value into
		/// it, so a pan step is the movement between two consecutive samples.
		/// </summary>
		private Vector2 previousScreenCentroid;

		private Vector2 currentScreenCentroid;

		/// <summary>
		/// World-space distance between the two touches' ground hits, taken from each touch's pos
		/// plus delta; this and currentDist are zero whenever the touch count is not two.
		/// </summary>
		private float previousDist;

		private float currentDist;

		/// <summary>
		/// Pan momentum per frame: each one-finger frame decays it by DragFriction and adds that
		/// frame's step, and Fling turns it into a glide.
		/// </summary>
		private Vector3 dragVelocity;

		private float pinchVelocity;

		/// <summary>
		/// Time.time of the latest two-finger frame; PinchComplete measures PinchCompleteDelay from
		/// here.
		/// </summary>
		private float lastPinchTime;

		/// <summary>
		/// Ids of the touches currently dragging; OnNewDrag caps the list at two.
		/// </summary>
		private List<int> touchIds = new List<int>();

		public CameraDragHelper() : base()
		{
		}

		public event EventHandler Completed
;

		private bool IsDragZoomComplete
		{
			get
			{
				return touchIds.Count == 0;
			}
		}

		public void Update(float elapsed)
		{
			if (touchIds.Count > 0)
			{
				UpdateDrag();
				if (touchIds.Count == 2)
				{
					lastPinchTime = Time.time;
					dragVelocity = Vector3.zero;
					float num = currentDist - previousDist;
					// The distance moves by the spread change times PinchZoomSpeed, for example a
					// spread change of 0.5 with speed 0.2 adds 0.1.
					float distance = WorldCamera.ActiveInstance.Distance + num * WorldCamera.ActiveInstance.PinchZoomSpeed;
					WorldCamera.ActiveInstance.SetCameraDistance(distance, 0.01f, true, false);
					// When the pinch reverses direction, the old momentum is dropped so it cannot
					// work against the new direction.
					if (Mathf.Sign(num) != Mathf.Sign(pinchVelocity))
					{
						pinchVelocity = 0f;
					}
					pinchVelocity *= WorldCamera.ActiveInstance.PinchFriction;
					pinchVelocity += num;
					if (Mathf.Approximately(pinchVelocity, 0f))
					{
						pinchVelocity = 0f;
					}
				}
				else if (touchIds.Count == 1)
				{
					// Once the pinch delay has passed, leftover pinch momentum is cleared and the
					// distance is snapped.
					if (PinchComplete())
					{
						pinchVelocity = 0f;
						WorldCamera.ActiveInstance.SnapDistanceToScroll();
					}
					Vector3 vector = WorldCamera.ActiveInstance.Raycast(previousScreenCentroid, Vector3.one, -1f);
					Vector3 b = WorldCamera.ActiveInstance.Raycast(currentScreenCentroid, Vector3.one, -1f);
					// Previous minus current ground hit, so the world follows the finger: dragging
					// right moves the look-at point left.
					Vector3 vector2 = vector - b;
					Vector3 vector3 = WorldCamera.ActiveInstance.LookAtPosition + vector2;
					WorldCamera.ActiveInstance.SetLookAtPosition(vector3, 0f, false, true, null);
					dragVelocity *= WorldCamera.ActiveInstance.DragFriction;
					dragVelocity += vector2;
					if (!Mathf.Approximately(0f, vector2.magnitude))
					{
						// A step that turns more than DragAngleCutoff degrees away from the
						// built-up velocity resets it, so a fling follows only the latest
						// direction.
						float num2 = Vector3.Angle(vector2, dragVelocity);
						if (num2 > WorldCamera.ActiveInstance.DragAngleCutoff)
						{
							dragVelocity = Vector3.zero;
						}
					}
					// If the camera did not end at the requested point, the drag counts as blocked
					// and its momentum is cleared.
					if (vector3 != WorldCamera.ActiveInstance.LookAtPosition)
					{
						dragVelocity = Vector3.zero;
					}
					// Only x and z are snapped to exact zero; y is left unchanged.
					if (Mathf.Approximately(dragVelocity.x, 0f))
					{
						dragVelocity.x = 0f;
					}
					if (Mathf.Approximately(dragVelocity.z, 0f))
					{
						dragVelocity.z = 0f;
					}
				}
			}
		}

		/// <summary>
		/// Only DragBegin and DragEnd are handled; every other event is ignored.
		/// </summary>
		public void AddInputEvent(InputEvents inputEvent, InputManager.InputEventInfo eventInfo)
		{
			switch (inputEvent)
			{
			case InputEvents.DragBegin:
				OnNewDrag(eventInfo);
				break;
			case InputEvents.DragEnd:
				OnDragEnd();
				// The fling and Completed happen only after every tracked touch has lifted.
				if (IsDragZoomComplete)
				{
					Fling();
					if (Completed != null)
					{
						Completed(this, EventArgs.Empty);
					}
				}
				break;
			}
		}

		private void OnNewDrag(InputManager.InputEventInfo eventInfo)
		{
			// A third finger is ignored. The id comes from UICamera.currentTouchID, so this must
			// run while that touch's event is being dispatched.
			if (touchIds.Count < 2)
			{
				touchIds.Add(UICamera.currentTouchID);
				UpdateDrag();
			}
		}

		private void OnDragEnd()
		{
			touchIds.Remove(UICamera.currentTouchID);
			UpdateDrag();
		}

		private void UpdateDrag()
		{
			previousScreenCentroid = currentScreenCentroid;
			currentScreenCentroid = Vector2.zero;
			// Touches that UICamera no longer returns are skipped in the sum but still counted in
			// the divisor below.
			foreach (int num in touchIds)
			{
				UICamera.MouseOrTouch touch = UICamera.GetTouch(num, false);
				if (touch != null)
				{
					currentScreenCentroid += touch.pos;
				}
			}
			currentScreenCentroid /= (float)touchIds.Count;
			if (touchIds.Count == 2)
			{
				UICamera.MouseOrTouch touch2 = UICamera.GetTouch(touchIds[0], false);
				UICamera.MouseOrTouch touch3 = UICamera.GetTouch(touchIds[1], false);
				if (touch2 != null && touch3 != null)
				{
					previousDist = Vector3.Distance(WorldCamera.ActiveInstance.Raycast(touch2.pos + touch2.delta, Vector3.zero, -1f), WorldCamera.ActiveInstance.Raycast(touch3.pos + touch3.delta, Vector3.zero, -1f));
					currentDist = Vector3.Distance(WorldCamera.ActiveInstance.Raycast(touch2.pos, Vector3.zero, -1f), WorldCamera.ActiveInstance.Raycast(touch3.pos, Vector3.zero, -1f));
				}
			}
			else
			{
				previousDist = 0f;
				currentDist = 0f;
			}
		}

		private void Fling()
		{
			// A drag glide happens only once the pinch delay has passed since the last two-finger
			// frame.
			if (PinchComplete())
			{
				Vector3 vector = WorldCamera.ActiveInstance.LookAtPosition;
				if (!WorldCamera.ActiveInstance.IsPointInBounds(vector, 0f))
				{
					// A look-at point out of bounds eases back to the clamped point over
					// ElasticSnapTime.
					WorldCamera.ActiveInstance.SetLookAtPosition(WorldCamera.ActiveInstance.ClampPointToBounds(vector, 0f, true), WorldCamera.ActiveInstance.ElasticSnapTime, false, true, null);
				}
				else if (dragVelocity != Vector3.zero)
				{
					// Projects the glide by adding the velocity and then decaying it; for example
					// velocity (1,0,0) with friction 0.5 adds 1+0.5+0.25+... for about 2 units
					// over ten steps.
					for (int i = 0; i < 10; i++)
					{
						vector += dragVelocity;
						dragVelocity *= WorldCamera.ActiveInstance.DragFriction;
						if (Mathf.Approximately(dragVelocity.magnitude, 0f))
						{
							break;
						}
					}
					Vector3 vector2 = WorldCamera.ActiveInstance.ClampPointToBounds(vector, 0f, false);
					// The glide time grows with the distance travelled and has MinDragFlingTime as
					// its floor.
					float num = Vector3.Distance(WorldCamera.ActiveInstance.LookAtPosition, vector2) * WorldCamera.ActiveInstance.DragFlingTimeMod;
					num = Mathf.Max(num, WorldCamera.ActiveInstance.MinDragFlingTime);
					WorldCamera.ActiveInstance.SetLookAtPosition(vector2, num, false, false, WorldCamera.ActiveInstance.EastOutQrt);
				}
			}
			else
			{
				float num2 = 0f;
				if (!Mathf.Approximately(num2, 0f))
				{
					for (int j = 0; j < 10; j++)
					{
						num2 += pinchVelocity * WorldCamera.ActiveInstance.PinchZoomSpeed;
						pinchVelocity *= WorldCamera.ActiveInstance.PinchFriction;
						if (Mathf.Approximately(pinchVelocity, 0f))
						{
							break;
						}
					}
					num2 = Mathf.Clamp01(WorldCamera.ActiveInstance.Distance + num2);
					float num3 = Mathf.Abs(num2 - WorldCamera.ActiveInstance.Distance) * WorldCamera.ActiveInstance.PinchFlingTimeMod;
					WorldCamera.ActiveInstance.SetCameraDistance(num2, num3, false, true);
				}
				else
				{
					WorldCamera.ActiveInstance.SnapDistanceToScroll();
				}
			}
		}

		private bool PinchComplete()
		{
			// True once PinchCompleteDelay seconds have passed since the last two-finger frame.
			return lastPinchTime + WorldCamera.ActiveInstance.PinchCompleteDelay < Time.time;
		}
	}
}
