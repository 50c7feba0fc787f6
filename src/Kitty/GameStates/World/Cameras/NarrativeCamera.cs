/*
 * Tweens a pivot transform and its child camera toward a goal of pivot position, local camera
 * offset, local rotation and field of view. SetGoal records the current values as the start and
 * the goal as the end, and Apply eases between them; Update advances the tween while moving is
 * set. While following a game object, a running tween keeps re-aiming its end pivot at the object,
 * and once no tween runs, each Update sets a zero-duration goal so the camera stays on it. The
 * Distance setter and both FocusOnTarget overloads go through SetGoal, while CopyFrom stops any
 * tween and copies another camera's transforms at once.
 */
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The camera of scripted scenes (dialogs, cutscenes): it frames a target from a free offset, rotation and field of
	/// view rather than the world camera's zoom. Its pivot moves to the target and the camera to the offset from it,
	/// tweened over the given duration. Switching to it copies the world camera's framing.
	/// </summary>
	public class NarrativeCamera : BaseCamera
	{
		/// <summary>
		/// Set in both Awake and Start, so the instance that ran them last is the one stored.
		/// </summary>
		public static NarrativeCamera ActiveInstance;

		[Tooltip("Seconds a focus takes when none is given")]
		[SerializeField]
		private float defaultDuration = 0.5f;

		private Vector3 fromPivot;
		private Vector3 toPivot;
		private Vector3 fromOffset;
		private Vector3 toOffset;
		private Quaternion fromRotation;
		private Quaternion toRotation;
		private float fromFov;
		private float toFov;
		private float duration;
		private float elapsed;
		private bool moving;

		private Vector3 followPositionOffset;
		private Vector3 followRotationOffset;
		private float followFov;

		public override void Start()
		{
			base.Start();
			ActiveInstance = this;
		}

		private void Awake()
		{
			ActiveInstance = this;
		}

		public override void Update()
		{
			if (followGameObject != null)
			{
				if (moving)
				{
					// Only the end pivot tracks the moving object here; the goal offset, rotation
					// and field of view stay as set.
					toPivot = followGameObject.transform.position;
				}
				else
				{
					// A zero duration makes SetGoal call Apply(1f) at once, which clears moving
					// again, so this runs on every Update while following.
					SetGoal(followGameObject.transform.position, followPositionOffset, followRotationOffset, followFov, 0f);
				}
			}

			if (!moving || cam == null)
			{
				return;
			}

			elapsed += Time.deltaTime;
			// A zero duration gives progress 1 directly rather than dividing by zero.
			Apply(duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f);
		}

		private void Apply(float progress)
		{
			// Ease-out: progress 0.5 gives 0.75, so motion slows towards the goal.
			float eased = 1f - (1f - progress) * (1f - progress);

			CachedTransform.position = Vector3.Lerp(fromPivot, toPivot, eased);
			cam.transform.localPosition = Vector3.Lerp(fromOffset, toOffset, eased);
			cam.transform.localRotation = Quaternion.Slerp(fromRotation, toRotation, eased);
			cam.fieldOfView = Mathf.Lerp(fromFov, toFov, eased);

			if (progress >= 1f)
			{
				moving = false;
			}
		}

		/// <summary>
		/// The camera's distance from its pivot.
		/// </summary>
		public override float Distance
		{
			get { return cam != null ? cam.transform.localPosition.magnitude : 0f; }
			set
			{
				if (cam == null)
				{
					return;
				}

				Vector3 offset = cam.transform.localPosition;
				// A zero offset has no direction, so the camera is put straight behind the pivot.
				Vector3 direction = offset.sqrMagnitude > 0f ? offset.normalized : Vector3.back;
				// Keeps the pivot, rotation and field of view; only the distance changes, over
				// defaultDuration.
				SetGoal(CachedTransform.position, direction * value, cam.transform.localEulerAngles, cam.fieldOfView, defaultDuration);
			}
		}

		public override void FocusOnTarget(Vector3 targetWorldPosition, float targetDistance = -1f, float duration = -1f)
		{
			if (cam == null)
			{
				return;
			}

			Vector3 offset = cam.transform.localPosition;
			// A distance of -1 keeps the current offset unchanged.
			if (!Mathf.Approximately(targetDistance, -1f))
			{
				Vector3 direction = offset.sqrMagnitude > 0f ? offset.normalized : Vector3.back;
				offset = direction * targetDistance;
			}

			SetGoal(targetWorldPosition, offset, cam.transform.localEulerAngles, cam.fieldOfView, duration);
		}

		public override void FocusOnTarget(Vector3 targetWorldPosition, Vector3 positionOffset, Vector3 rotationOffset, float fov, float duration = -1f)
		{
			SetGoal(targetWorldPosition, positionOffset, rotationOffset, fov, duration);
		}

		public override void FollowTarget(GameObject targetGameObject, Vector3 positionOffset, Vector3 rotationOffset, float fov, float timeToReachTarget = -1f)
		{
			base.FollowTarget(targetGameObject, positionOffset, rotationOffset, fov, timeToReachTarget);
			followPositionOffset = positionOffset;
			followRotationOffset = rotationOffset;
			followFov = fov;

			if (targetGameObject != null)
			{
				// With a null target only the follow offsets are stored and no tween starts.
				SetGoal(targetGameObject.transform.position, positionOffset, rotationOffset, fov, timeToReachTarget);
			}
		}

		/// <summary>
		/// Takes the other camera's pivot, camera offset, rotation and field of view.
		/// </summary>
		public override void CopyFrom(BaseCamera other, BaseCamera stayWithinBoundsCamera = null)
		{
			if (other == null || other.Camera == null || cam == null)
			{
				return;
			}

			// Clearing moving stops Update from overwriting the copied values with an older tween.
			moving = false;
			CachedTransform.position = other.CachedTransform.position;
			CachedTransform.rotation = other.CachedTransform.rotation;
			cam.transform.localPosition = other.Camera.transform.localPosition;
			cam.transform.localRotation = other.Camera.transform.localRotation;
			cam.fieldOfView = other.Camera.fieldOfView;
		}

		/// <summary>
		/// The point of the ground plane (through the pivot) under the screen position.
		/// </summary>
		public override Vector3 Raycast(Vector2 screenPosition, Vector3 defaultPosition, float distanceForCast = -1)
		{
			if (cam == null)
			{
				return defaultPosition;
			}

			// A horizontal plane at the pivot's height; a ray that never meets it in front of the
			// camera yields defaultPosition.
			Plane plane = new Plane(Vector3.up, CachedTransform.position);
			Ray ray = cam.ScreenPointToRay(screenPosition);
			float distance;
			return plane.Raycast(ray, out distance) ? ray.origin + ray.direction * distance : defaultPosition;
		}

		private void SetGoal(Vector3 pivot, Vector3 offset, Vector3 eulerAngles, float fov, float tweenDuration)
		{
			if (cam == null)
			{
				return;
			}

			if (cachedTransform == null)
			{
				cachedTransform = transform;
			}

			fromPivot = CachedTransform.position;
			fromOffset = cam.transform.localPosition;
			fromRotation = cam.transform.localRotation;
			fromFov = cam.fieldOfView;

			toPivot = pivot;
			toOffset = offset;
			toRotation = Quaternion.Euler(eulerAngles);
			// A field of view of 0 or less keeps the camera's current one.
			toFov = fov > 0f ? fov : cam.fieldOfView;

			// -1 picks defaultDuration; any other negative becomes 0, so -2 applies the goal
			// immediately.
			duration = Mathf.Approximately(tweenDuration, -1f) ? defaultDuration : Mathf.Max(0f, tweenDuration);
			elapsed = 0f;
			moving = true;

			if (duration <= 0f)
			{
				Apply(1f);
			}
		}
	}
}
