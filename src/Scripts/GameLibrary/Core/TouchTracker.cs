/*
 * Turns left-mouse input in the editor, or touch input on devices, into touched, released,
 * clicked, held and dragged events for the collider on this object. Each Update runs a small state
 * machine. A Began whose ray hits the collider starts tracking. While tracking, each frame checks
 * Ended first, then Moved, then the hold timer. The static helpers turn a touch phase into a
 * screen position and raycast from the camera that NGUITools finds for a layer.
 */
using UnityEngine;

namespace Core
{
	public class TouchTracker : MonoBehaviour
	{

		public delegate void TouchDelegate( TouchTracker touchTracker, Vector2 screenTouchPosition );
		public delegate void DraggedDelegate( TouchTracker touchTracker, Vector2 delta, Vector2 screenTouchPosition );

		public event TouchDelegate TouchedEvent;
		public event TouchDelegate ReleasedEvent;
		public event TouchDelegate ClickedEvent;
		public event TouchDelegate HeldEvent;
		public event DraggedDelegate DraggedEvent;

		/// <summary>
		/// Set from a hitting Began until the next Ended or Reset; while false only Began is
		/// examined.
		/// </summary>
		bool touching = false;
		
		/// <summary>
		/// Seconds of Time.fixedTime before HeldEvent; with 0.1, a touch starting at 2.0 holds once
		/// fixedTime exceeds 2.1.
		/// </summary>
		public float HoldTime = 0.100f;
		float holdStartTime;
		bool holdEventDispatched;

		/// <summary>
		/// Screen distance from the start point, compared squared: with 10, a move of (6,8) gives
		/// 100, not above 100, so it is no drag yet.
		/// </summary>
		public float DragThreshold;
		bool dragThresholdBroken;

		Vector2 initialTouchPosition;
		Vector2 lastFrameTouchPosition;
		Vector2 totalTouchDelta;

		Vector2 touchLocation;
	
		/// <summary>
		/// Drops any touch in progress without raising events, so the next hitting Began starts
		/// fresh.
		/// </summary>
		public void Reset()
		{
			this.touching = false;
			this.holdEventDispatched = false;
			this.dragThresholdBroken = false;
		}

		void Update()
		{
			// Needs a Collider on this object, since the hit test reads its layer.
			if( !this.touching && (TouchTracker.HasTouchPhaseOccurred( TouchPhase.Began, out this.touchLocation ) && TouchTracker.TouchHitObject( this.GetComponent<Collider>(), this.touchLocation )) )
			{
				this.initialTouchPosition = this.lastFrameTouchPosition = this.touchLocation;
				this.totalTouchDelta = Vector2.zero;

				this.dragThresholdBroken = false;
				this.holdEventDispatched = false;
				this.holdStartTime = Time.fixedTime;

				this.touching = true;

				if( this.TouchedEvent != null )
					this.TouchedEvent( this, this.touchLocation );
			}
			else if( this.touching )
			{
				// Ended is tested before Moved, so a frame holding both releases without a last
				// drag.
				bool releasedThisFrame = TouchTracker.HasTouchPhaseOccurred( TouchPhase.Ended, out this.touchLocation );
				if( releasedThisFrame )
				{
					this.touching = false;

					this.initialTouchPosition = this.touchLocation;
					this.totalTouchDelta = Vector2.zero;

					// A click also needs the release point to still hit the collider.
					if( !this.dragThresholdBroken && TouchTracker.TouchHitObject( this.GetComponent<Collider>(), this.touchLocation ) && this.ClickedEvent != null )
						this.ClickedEvent( this, this.touchLocation );

					//always dispatch a Release event incase the user wants to know that the object is no  longer being touched (regardless of dragThreshold)
					if( this.ReleasedEvent != null )
						this.ReleasedEvent( this, this.touchLocation );
				}
				else if( TouchTracker.HasTouchPhaseOccurred( TouchPhase.Moved, out this.touchLocation ) )
				{
					this.totalTouchDelta = this.touchLocation - this.initialTouchPosition;
					// Once broken, the threshold stays broken until the next Began, which blocks
					// both click and hold.
					if( !this.dragThresholdBroken && this.totalTouchDelta.sqrMagnitude > ( this.DragThreshold * this.DragThreshold ) )
					{
						this.dragThresholdBroken = true;
					}

					if( this.dragThresholdBroken && this.DraggedEvent != null )
						this.DraggedEvent( this, this.touchLocation - this.lastFrameTouchPosition, this.touchLocation );

					this.lastFrameTouchPosition = this.touchLocation;
				}

				// See if we should dispatch a Hold event
				if( this.touching && !this.dragThresholdBroken && !this.holdEventDispatched && Time.fixedTime - this.holdStartTime > this.HoldTime )
				{
					// Fires at most once per touch, and never after release in the same frame; its
					// position comes from GetTouchLocation.
					this.holdEventDispatched = true;
					if( this.HeldEvent != null )
						this.HeldEvent( this, TouchTracker.GetTouchLocation() );
				}
			}
		}

		
		/// <summary>
		/// The editor maps mouse down/up to Began/Ended and any mouse-axis motion to Moved. Devices
		/// return the first touch in the array with that phase, whichever finger it is. No match
		/// yields false and zero.
		/// </summary>
		public static bool HasTouchPhaseOccurred( TouchPhase phase, out Vector2 screenPosition )
		{
			if( Application.isEditor )
			{
				if( (phase == TouchPhase.Began && Input.GetMouseButtonDown( 0 )) || (phase == TouchPhase.Ended && Input.GetMouseButtonUp( 0 )) )
				{
					screenPosition = Input.mousePosition;
					return true;
				}

				if( phase == TouchPhase.Moved && (Mathf.Abs( Input.GetAxis( "Mouse X" ) ) > 0 || Mathf.Abs( Input.GetAxis( "Mouse Y" ) ) > 0) )
				{
					screenPosition = Input.mousePosition;
					return true;
				}
			}
			else
			{
				Touch[] touches = Input.touches;

				for( int i = 0; i < touches.Length; i++ )
				{
					Touch t = touches[i];
					if( t.phase == phase )
					{
						screenPosition = t.position;
						return true;
					}
				}		
			}

			screenPosition = Vector2.zero;
			return false;
		}


		// Returns the location of the first touch presently occurring
		public static Vector2 GetTouchLocation()
		{
			if( Application.isEditor )
			{
				return Input.mousePosition;
			}
			else if( Input.touches.Length > 0 )
			{
				return Input.touches[0].position;
			}
			else
			{
				return Vector2.zero;
			}
		}


		public static bool HasTouchOccurredThisFrame()
		{
			// The editor only reports a press this frame, while devices report any active touch.
			if( Application.isEditor )
				return Input.GetMouseButtonDown( 0 );

			return Input.touches.Length > 0;
		}

		public static bool HasTouchPhaseOccurred( TouchPhase phase )
		{
			Vector2 screenPosition;

			return HasTouchPhaseOccurred( phase, out screenPosition );
		}

		public static bool HasTouchPhaseOccurredForLayer( TouchPhase phase, int layer )
		{
			Vector2 screenPosition;

			if( HasTouchPhaseOccurred( phase, out screenPosition ) )
			{
				Ray ray = NGUITools.FindCameraForLayer( layer ).ScreenPointToRay( screenPosition );

				RaycastHit hit;
				if( Physics.Raycast( ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << layer ) )
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Masked to the target's layer, so another collider on that layer in front of it makes
		/// this false.
		/// </summary>
		public static bool TouchHitObject( Collider target, Vector3 touchPos )
		{
			Ray ray = NGUITools.FindCameraForLayer( target.gameObject.layer ).ScreenPointToRay( touchPos );
			
			RaycastHit hit;
			if( Physics.Raycast( ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << target.gameObject.layer ) && hit.collider == target )
			{
				return true;
			}

			return false;
		}

		public static bool TouchHitObject( Collider target, Ray inputRay )
		{
			RaycastHit hit;
			if( Physics.Raycast( inputRay.origin, inputRay.direction, out hit, Mathf.Infinity, 1 << target.gameObject.layer ) && hit.collider == target )
			{
				return true;
			}

			return false;
		}

	}
}
