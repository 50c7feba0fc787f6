using System;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Zooms the world camera. It sits on the camera object, under the world camera's look-at pivot. The zoom T runs
	/// from 0 (near) to 1 (far): the pitch, the distance back from the pivot and the field of view follow it along
	/// their curves. SetT tweens to a new zoom; a zoom outside [ScrollMin, ScrollMax] (a pinch past the limits) can be
	/// rubberbanded back to the limit. UpdateDistance advances the tween and places the camera; the world camera
	/// calls it every frame.
	/// </summary>
	public class CameraZoomController : MonoBehaviour
	{
		/// <summary>
		/// A smooth curve from 0 to 1 on [0, 1]: ease, 0 for linear, 1 for a smoothstep.
		/// </summary>
		[Serializable]
		public class ZoomCurve
		{
			[SerializeField]
			private float ease;

			public ZoomCurve(float ease)
			{
				this.ease = ease;
			}

			public float Evaluate(float t)
			{
				t = Mathf.Clamp01(t);
				float smooth = t * t * (3f - 2f * t);
				return Mathf.Lerp(t, smooth, ease);
			}
		}

		[Header("Zoom limits")]
		[SerializeField] private float scrollMin = 0f;
		[SerializeField] private float scrollMax = 1f;
		[Tooltip("Zoom steps SnapToScroll rounds to")]
		[SerializeField] private float scrollStep = 0.25f;

		[Header("Pitch")]
		[SerializeField] private float nearPitch = 35f;
		[SerializeField] private float farPitch = 55f;
		[SerializeField] private ZoomCurve pitchCurve = new ZoomCurve(0f);

		[Header("Distance from the look-at point")]
		[SerializeField] private float nearDistance = 12f;
		[SerializeField] private float farDistance = 40f;
		[SerializeField] private ZoomCurve distanceCurve = new ZoomCurve(0f);

		[Header("Field of view")]
		[SerializeField] private float nearFieldOfView = 30f;
		[SerializeField] private float farFieldOfView = 30f;

		[Header("Rubberband")]
		[SerializeField] private float rubberbandDuration = 0.2f;

		private float t = 0.5f;
		private float tweenFrom;
		private float tweenTo;
		private float tweenDuration;
		private float tweenElapsed;
		private bool tweening;
		private bool rubberbandOnComplete;
		private Camera cachedCamera;

		public float T
		{
			get { return t; }
		}

		public float ScrollMin
		{
			get { return scrollMin; }
		}

		public float ScrollMax
		{
			get { return scrollMax; }
		}

		public float NearPitch
		{
			get { return nearPitch; }
		}

		public float FarPitch
		{
			get { return farPitch; }
		}

		public ZoomCurve PitchCurve
		{
			get { return pitchCurve; }
		}

		/// <summary>
		/// How far the zoom is past its limits (0 within them): the camera's jiggle when pinched too far.
		/// </summary>
		public float JiggleAmount
		{
			get
			{
				if (t < scrollMin)
				{
					return scrollMin - t;
				}

				return t > scrollMax ? t - scrollMax : 0f;
			}
		}

		/// <summary>
		/// Tweens the zoom to target over duration seconds (at once for 0). clampToScroll keeps the target within the
		/// zoom limits; rubberbandOnComplete brings a target past them back to the nearest limit once reached.
		/// </summary>
		public void SetT(float target, float duration, bool clampToScroll = false, bool rubberbandOnComplete = false)
		{
			if (clampToScroll)
			{
				target = Mathf.Clamp(target, scrollMin, scrollMax);
			}

			this.rubberbandOnComplete = rubberbandOnComplete;

			if (duration <= 0f)
			{
				tweening = false;
				t = target;
				UpdateTransform(t);
				OnTweenComplete();
				return;
			}

			tweenFrom = t;
			tweenTo = target;
			tweenDuration = duration;
			tweenElapsed = 0f;
			tweening = true;
		}

		/// <summary>
		/// Rounds the zoom to the nearest zoom step within the limits.
		/// </summary>
		public void SnapToScroll()
		{
			float snapped = scrollStep > 0f ? Mathf.Round(t / scrollStep) * scrollStep : t;
			SetT(Mathf.Clamp(snapped, scrollMin, scrollMax), rubberbandDuration);
		}

		/// <summary>
		/// Advances the zoom tween and places the camera.
		/// </summary>
		public void UpdateDistance()
		{
			if (tweening)
			{
				tweenElapsed += Time.deltaTime;
				float progress = Mathf.Clamp01(tweenElapsed / tweenDuration);
				float eased = 1f - (1f - progress) * (1f - progress);
				t = Mathf.Lerp(tweenFrom, tweenTo, eased);

				if (progress >= 1f)
				{
					tweening = false;
					t = tweenTo;
					OnTweenComplete();
				}
			}

			UpdateTransform(t);
		}

		/// <summary>
		/// Places the camera for the zoom value, with an extra distance (jiggle) added.
		/// </summary>
		public void UpdateTransform(float value, float jiggle = 0f)
		{
			float pitch = Mathf.Lerp(nearPitch, farPitch, pitchCurve.Evaluate(value));
			float distance = GetDistance(value) + jiggle;

			Quaternion rotation = Quaternion.Euler(pitch, 0f, 0f);
			transform.localRotation = rotation;
			transform.localPosition = rotation * new Vector3(0f, 0f, -distance);

			Camera cameraComponent = CachedCamera;
			if (cameraComponent != null)
			{
				cameraComponent.fieldOfView = Mathf.Lerp(nearFieldOfView, farFieldOfView, distanceCurve.Evaluate(value));
			}
		}

		/// <summary>
		/// The zoom (within the limits) whose camera distance from target comes closest to that of a camera standing at
		/// cameraWorldPosition.
		/// </summary>
		public float ReverseEvaluateFromTargetWorldPosition(Vector3 target, Vector3 cameraWorldPosition)
		{
			float wanted = Vector3.Distance(target, cameraWorldPosition);
			float best = scrollMin;
			float bestDelta = float.MaxValue;

			const int samples = 100;
			for (int i = 0; i <= samples; i++)
			{
				float candidate = Mathf.Lerp(scrollMin, scrollMax, i / (float)samples);
				float delta = Mathf.Abs(GetDistance(candidate) - wanted);
				if (delta < bestDelta)
				{
					bestDelta = delta;
					best = candidate;
				}
			}

			return best;
		}

		private float GetDistance(float value)
		{
			return Mathf.LerpUnclamped(nearDistance, farDistance, distanceCurve.Evaluate(Mathf.Clamp01(value)) + (value - Mathf.Clamp01(value)));
		}

		private void OnTweenComplete()
		{
			if (rubberbandOnComplete && (t < scrollMin || t > scrollMax))
			{
				rubberbandOnComplete = false;
				SetT(Mathf.Clamp(t, scrollMin, scrollMax), rubberbandDuration);
			}
		}

		private Camera CachedCamera
		{
			get
			{
				if (cachedCamera == null)
				{
					cachedCamera = GetComponent<Camera>();
				}
				return cachedCamera;
			}
		}
	}
}
