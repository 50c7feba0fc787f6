/*
 * Shows an arrow sprite that follows a target, points in one of eight directions and raises
 * TargetClickedEvent when the target is clicked, or optionally on any click. Init reads the
 * property map, hooks the click sources, then places and rotates the arrow; Update repositions it
 * every frame after that. PlayOutro plays the exit clip if the Animation has one. When the clip
 * ends, Dispose unhooks the target's click proxy and the GameObject is destroyed.
 */
using Kitty.GameStates.World;
using System.Collections.Generic;
using System;
using Core;
using Kitty.Managers;
using Kitty.Utils;
using gs.data;
using UnityEngine;

namespace Kitty.UI {

	public class UIBouncingArrow : MonoBehaviour {

		public const string ASSET_ID = "UIBouncingArrow";

		private const string BOUNCE_OUTRO_ANIMATION = "UI_TutorialArrowDie";

		/// <summary>
		/// Init multiplies the enum index by this and rotates by the negated result around Z, so SE
		/// (index 3) gives a Z angle of -135.
		/// </summary>
		public const int FACING_DIRECTION_ROTATION_FACTOR = 45; // 45 degrees

		public const float DEFAULT_BOUNCE_PERIOD = 1.0f;

		[SerializeField]
		[Header( "UI Variables" )]
		private UI2DSprite arrowSprite = default;
		[SerializeField]
		private Animation bounceAnimation = default;
		[SerializeField]
		private Utils.AnimatorProxy animatorProxy = default;

		private Transform cachedTransform = null;
		private Transform target = null;
		private bool isTargetUIObject = false;
		private Vector3 offset = Vector3.zero;
		private FacingDirections facingDirection = FacingDirections.N;

		private EventTriggerProxy eventTriggerProxy = null;
		/// <summary>
		/// Records that Init created the proxy, so Dispose removes it rather than only
		/// unsubscribing from a proxy the target already had.
		/// </summary>
		private bool addedEventTriggerProxy = false;

		public Action<GameObject> TargetClickedEvent = null;

		public enum FacingDirections {
			N = 0,
			NE,
			E,
			SE,
			S,
			SW,
			W,
			NW,
		}

		public Transform Target { get { return target; } }

		public void Init(Dictionary<string, object> arrowProperties) {
			cachedTransform = transform;

			target = arrowProperties.Get<Transform>("targetTransform");
			isTargetUIObject = arrowProperties.Get<bool>("isTargetUIObject");
			offset = arrowProperties.Get<Vector3>("offset");

			facingDirection = arrowProperties.Get<FacingDirections>("facingDirection");

			// When set, the next click anywhere, handled in OnClick, raises TargetClickedEvent
			// once.
			bool destroyOnAnyClick = arrowProperties.Opt<bool>("destroy-on-any-click", false);
			if (destroyOnAnyClick) {
				UICamera.onClick += OnClick;
			}

			// Defaults to true, so a click on the target raises TargetClickedEvent unless the
			// caller turns it off.
			bool destroyOnTargetClick = arrowProperties.Opt<bool>("destroyOnTargetClick", true);

			if (destroyOnTargetClick) {
				eventTriggerProxy = target.GetComponent<EventTriggerProxy>();
				if (eventTriggerProxy == null) {
					eventTriggerProxy = target.gameObject.AddComponent<EventTriggerProxy>();
					addedEventTriggerProxy = true;
				}
				eventTriggerProxy.ClickedEvent += OnTargetClicked;
			}

			// Positions the arrow immediately instead of waiting for the first Update.
			UpdatePosition();

			// rotate the arrow to the facing direction before bouncing
			int degreesAroundArrowTip = (int)facingDirection * FACING_DIRECTION_ROTATION_FACTOR;
			// rotate in -Z because in the art the arrow tip is pointing towards +X.
			cachedTransform.localRotation = Quaternion.Euler(0, 0, -degreesAroundArrowTip);
		}

		public void Dispose() {
			if (eventTriggerProxy != null) {
				if (addedEventTriggerProxy) {
					Destroy(eventTriggerProxy);
					eventTriggerProxy = null;
				}
				else {
					eventTriggerProxy.ClickedEvent -= OnTargetClicked;
				}
			}
		}

		public void Update() {
			UpdatePosition();
		}

		private void UpdatePosition() {
			if (target == null) {
				return;
			}

			// first try to react to incoming NGUI L&F UI
			if (isTargetUIObject) {
				// For a UI target, copy its world position, then apply the offset in the arrow's
				// local space.
				cachedTransform.position = target.position;
				cachedTransform.localPosition += offset;
			}
			else {
				// Avoid world position set by NGUI by overriding it here.
				NGUIMath.OverlayPosition(cachedTransform, target.transform.position + offset, CameraManager.ActiveCamera.Camera, GameStates.World.KittyUICamera.ActiveInstance);
				// OverlayPosition has mapped the world point plus offset through the active world
				// camera onto the UI camera; the resulting world z is then forced to 0.
				Vector3 fixedPosition = cachedTransform.position;
				fixedPosition.z = 0;
				cachedTransform.position = fixedPosition;
			}
		}

		private void OnTargetClicked(GameObject clickedObject) {
			if (TargetClickedEvent != null) {
				// Reports the target rather than the clicked object, because the manager keys its
				// maps by target.
				TargetClickedEvent(target.gameObject);
			}
		}

		private void OnClick(GameObject go) {
			// Unsubscribes first, so this handler runs for a single click only.
			UICamera.onClick -= OnClick;

			if (TargetClickedEvent != null && target != null) {
				TargetClickedEvent(target.gameObject);
			}
		}

		public void PlayOutro() {
			// Without the outro clip, cleanup and destruction happen at once.
			if (bounceAnimation.GetClip(BOUNCE_OUTRO_ANIMATION) != null) {
				// The handler checks the clip name because the proxy can report completion of
				// other animations too.
				animatorProxy.AnimationComplete += (string animationName) => {
					if (animationName == BOUNCE_OUTRO_ANIMATION) {
						OnOutroComplete();
					}
				};
				bounceAnimation.Play(BOUNCE_OUTRO_ANIMATION);
			}
			else {
				OnOutroComplete();
			}
		}

		private void OnOutroComplete() {
			Dispose();

			Destroy(gameObject);
		}
	}

}
