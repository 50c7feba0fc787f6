using UnityEngine;
using gs;
using gs.log;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Base class for the cameras used in the world.
	/// </summary>
	public abstract class BaseCamera : MonoBehaviour
	{
		[SerializeField]
		protected Camera cam;

		/// <summary>
		/// Null until Start runs, so CachedTransform and anything using it, such as
		/// GetDistanceBetweenCameraAndOverlayTarget, need Start to have run first. An override of
		/// Start has to call base.Start to keep this set.
		/// </summary>
		protected Transform cachedTransform = null;
		protected GameObject followGameObject = null;

		/// <summary>
		/// Static, so one logger tagged with BaseCamera is shared by every camera subclass.
		/// </summary>
		protected static gs.log.Logger logger = LoggerFactory.GetLogger<BaseCamera>();

		/// <summary>
		/// Gets or sets the distance of the camera to the target.
		/// </summary>
		/// <value>The distance.</value>
		public abstract float Distance { get; set; }
		#region Mono Functions

		/// <summary>
		/// Initialize the instance.
		/// </summary>
		public virtual void Start()
		{
			// Give this guy the ol' cachin' treatment
			cachedTransform = transform;

			// Rotate the camera so it faces towards the middle of the board at an angle
			cachedTransform.rotation = Quaternion.Euler( new Vector3( 0.0f, 45.0f, 0.0f ) );
		}

		/// <summary>
		/// Called every frame.
		/// </summary>
		public virtual void Update() { }

		#endregion Mono Functions

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		public virtual void Dispose()
		{
			// Goes through the virtual UnFollowTarget so that an override's own cleanup also runs.
			UnFollowTarget();
		}

		/// <summary>
		/// Copy the transform data from another camera to this.
		/// </summary>
		/// <param name="other">The other Base Camera.</param>
		/// <param name="stayWithinBoundsCamera">If not null, uses this camera to keep this camera within scroll bounds.</param>
		public virtual void CopyFrom(BaseCamera other, BaseCamera stayWithinBoundsCamera=null)
		{
			// Base fallback for cameras that don't override this: it logs an error and leaves the
			// camera unchanged.
			logger.Error("CopyFrom is not implemented for this camera!");
		}

        /// <summary>
        /// Focuses the camera on the target.
        /// </summary>
        /// <param name="targetWorldPosition">The target world position.</param>
        /// <param name="targetDistance">Target distance.</param>
        /// <param name="duration">Length of time it should take to reach target.</param>
        public virtual void FocusOnTarget( Vector3 targetWorldPosition, float targetDistance = -1.0f, float duration = -1.0f)
		{
            logger.Error("FocusOnTarget(Vector3,float,float) is not implemented for this camera!");
        }

        /// <summary>
        /// Focuses on target.
        /// </summary>
        /// <param name="targetWorldPosition">The target world position.</param>
        /// <param name="positionOffset">An offset from the target position.</param>
        /// <param name="rotationOffset">An offset from the perfectly angled rotation.</param>
        /// <param name="fov">Target fov.</param>
        /// <param name="duration">Time to reach target fov and offset.</param>
		public virtual void FocusOnTarget(Vector3 targetWorldPosition, Vector3 positionOffset, Vector3 rotationOffset, float fov, float duration = -1.0f)
		{
			logger.Error("FocusOnTarget(Vector3,Vector3,Vector3,float,float) is not implemented for this camera!");
		}

        /// <summary>
        /// Focuses the camera on the target.
        /// </summary>
        /// <param name="targetGameObject">The target game object.</param>
        /// <param name="targetDistance">Target distance.</param>
        /// <param name="duration">Length of time it should take to reach target.</param>
        public virtual void FocusOnTarget(GameObject targetGameObject, float targetDistance = -1.0f, float duration = -1.0f)
		{
			// The position is read once here, so later movement of the object is not followed. A
			// null target throws.
			FocusOnTarget(targetGameObject.transform.position, targetDistance, duration);
		}

        /// <summary>
        /// Focuses the on target.
        /// </summary>
        /// <param name="targetGameObject">Target game object.</param>
        /// <param name="positionOffset">An offset from the target position.</param>
        /// <param name="rotationOffset">An offset from the prefect rotation.</param>
        /// <param name="fov">Target fov.</param>
        /// <param name="duration">Time to reach target fov and offset.</param>
		public virtual void FocusOnTarget(GameObject targetGameObject, Vector3 positionOffset, Vector3 rotationOffset, float fov, float duration=-1.0f)
		{
			// Reads the object's position once, as above.
			FocusOnTarget(targetGameObject.transform.position, positionOffset, rotationOffset, fov, duration);
		}

		/// <summary>
		/// Tweens the camera to the specified distance.
		/// </summary>
		/// <param name="targetDistance">The distance from the center to look.</param>
		/// <param name="duration">Duration for moving the camera.</param>
		/// <param name="clampToScroll">If set to <c>true</c> clamp to scroll bounds.</param>
		/// <param name="rubberbandOnComplete">If set to <c>true</c> rubberbands back to previous distance after reaching set distance.</param>
		public virtual void SetCameraDistance(float targetDistance, float duration, bool clampToScroll = false, bool rubberbandOnComplete=false)
		{
			logger.Error("SetCameraDistance is not implemented for this camera!");
		}

		/// <summary>
		/// Repositions the camera so that the target world position is not obscured by a UI widget.
		/// </summary>
		/// <param name="worldTarget">World target.</param>
		/// <param name="overlayWidget">Overlay widget.</param>
		/// <param name="duration">Duration of movement.</param>
		public virtual void RepositionForUIOverlay(Vector3 worldTarget, UIWidget overlayWidget, float duration = -1, float cameraDistance=-1)
		{
			logger.Error("RepositionForUIOverlay is not implemented for this camera!");
		}

		/// <summary>
		/// Finds the distance between the camera and overlay target.
		/// </summary>
		/// <returns>The distance between camera and overlay target.</returns>
		/// <param name="worldTarget">The target in world space.</param>
		/// <param name="overlayWidget">Widget which is overlaying target.</param>
		public virtual Vector3 GetDistanceBetweenCameraAndOverlayTarget(Vector3 worldTarget, UIWidget overlayWidget, float cameraDistance = -1)
		{
			// The camera is moved onto the target only for the raycast below, so the ray is cast
			// as if the camera were centred on the target. The position is restored before
			// returning, and nothing else should read the transform in between.
			var originalPosition = CachedTransform.position;
			CachedTransform.position = worldTarget;

			// The widget's world position is turned into screen pixels through the UI camera, then
			// cast through this camera.
			Vector3 uiCameraPosition = UICamera.mainCamera.WorldToScreenPoint(overlayWidget.transform.position);
			Vector3 nonUiWorldPosition = Raycast(uiCameraPosition, Vector3.zero, cameraDistance);

			CachedTransform.position = originalPosition;

			// For example, a target at (5, 0, 5) whose widget ray hits (2, 0, 3) gives (3, 0, 2).
			return worldTarget - nonUiWorldPosition;
		}

		/// <summary>
		/// Converts position from the UI space to the world space.
		/// </summary>
		/// <returns>The space to world position.</returns>
		/// <param name="uiPosition">Position in world space.</param>
		public virtual Vector3 UISpaceToWorldPosition(Vector3 uiPosition)
		{
			// Converts through KittyUICamera.ActiveInstance rather than UICamera.mainCamera, and
			// casts with the default distance.
			return Raycast(KittyUICamera.ActiveInstance.WorldToScreenPoint(uiPosition), Vector3.zero);
		}

		/// <summary>
		/// Raycast at a position, and return the point of collision.
		/// </summary>
		/// <returns>The cast.</returns>
		/// <param name="screenPosition">Screen space position to raycast.</param>
		/// <param name="defaultPosition">Position to return if raycast fails / hits nothing.</param>
		/// <param name="distanceForCast">Distance to perform the cast.</param>
		public virtual Vector3 Raycast(Vector2 screenPosition, Vector3 defaultPosition, float distanceForCast = -1)
		{
			logger.Error("Raycast is not implemented for this camera!");
			return Vector3.zero;
		}

        /// <summary>
        /// Follows the game object.
        /// </summary>
        /// <param name="targetGameObject">The target game object transform.</param>
        /// <param name="followDistance">Target distance.</param>
        /// <param name="timeToReachTarget">Time take to reach target.</param>
		public virtual void FollowTarget(GameObject targetGameObject, float followDistance = -1.0f, float timeToReachTarget = -1.0f)
		{
			// The base only records the target and ignores the other arguments; any movement
			// belongs to overriding cameras.
			followGameObject = targetGameObject;
		}

        /// <summary>
        /// Follow the specified targetGameObject with the specified positionOffset and timeToReachTarget.
        /// </summary>
        /// <param name="targetGameObject">Target game object.</param>
        /// <param name="positionOffset">The Position offset relative to target.</param>
        /// <param name="rotationOffset">The Euler Rotation offset realtive to target.</param>
        /// <param name="fov">The Field Of View to use.</param>
        /// <param name="timeToReachTarget">Time to reach target.</param>
		public virtual void FollowTarget(GameObject targetGameObject, Vector3 positionOffset, Vector3 rotationOffset, float fov, float timeToReachTarget=-1.0f)
		{
			followGameObject = targetGameObject;
		}

		/// <summary>
		/// Stops following target.
		/// </summary>
		public virtual void UnFollowTarget()
		{
			followGameObject = null;
		}

		public Transform CachedTransform
		{
			get
			{
				return cachedTransform;
			}
		}

		/// <summary>
		/// Set through the serialized field, not looked up at runtime.
		/// </summary>
		public Camera Camera
		{
			get
			{
				return cam;
			}
		}
	}
}
