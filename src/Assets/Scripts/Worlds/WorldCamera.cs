/*
 * Drives the world-map camera by keeping a look-at point in a Vector3 tween and copying the
 * tween's current value to the transform position in UpdateTransform, which Update runs every
 * frame. Zoom is a normalized distance T owned by cameraZoomController: this class clamps it,
 * forwards it, and reads it back. Every look-at move goes through SetLookAtPosition, which first
 * clamps the point to a box built from the current world's rect widened by per-side offsets. Start
 * must run before LookAtPosition is read, because Start's SetLookAtPosition call creates the
 * tween. Most tunables are read through properties that return a debug console value instead of
 * the serialized field when overrides are switched on.
 */
using UnityEngine;
using Kitty.GameStates.World;
using Kitty.Utils;
using Kitty.Managers;
using Kitty.DebugConsole;

using gs;
using gs.tween;

namespace Kitty.GameStates.World
{
    /// <summary>
    /// Camera used in the world map.
    /// </summary>
    public class WorldCamera : BaseCamera
    {
        const float CURVE_SAMPLES = 100;

        /// <summary>
        /// Assigned in Start, so it refers to the instance whose Start ran last.
        /// </summary>
        public static WorldCamera ActiveInstance;


        /// <summary>
        /// Holds the zoom state: T, the scroll range, and the pitch curve used in CopyFrom and
        /// Raycast.
        /// </summary>
        [SerializeField] private CameraZoomController cameraZoomController;
        /// <summary>
        /// Stays null until the first SetLookAtPosition call or the first EastOutQrt access;
        /// UpdateTransform does nothing while it is null.
        /// </summary>
        private TweenVector lookAtTween;

        /// <summary>
        /// Captured once in Start from the screen size; Bump divides pixel coordinates by it, so a
        /// later resolution change is not picked up.
        /// </summary>
        private Rect screenRect;

        #region debug console values

        /// <summary>
        /// Each serialized field in this region is paired with a console key, and the matching
        /// property near the end of the class returns the console value only while UseDebugSettings
        /// is true.
        /// </summary>
        [Tooltip("Should the camera be orthographic")]
        [SerializeField] private bool useOrthographic = false;
        public const string DEBUG_USE_ORTHO = "cameraUseOrtho";

        [Tooltip("The near clip plane for the camera")]
        [SerializeField] private float nearClipPlane = 0.3f;
        public const string DEBUG_NEAR_CLIP = "cameraNearClipPlane";

        [Tooltip("Default duration of time that the camera will take to move.")]
        [SerializeField] private float defaultTweenDuration = 0.1f;
        public const string DEBUG_DEFAULT_TWEEN_DUR = "cameraDefaultTweenDuration";

        [Tooltip("Flag to determine if this camera should use debug settings from the debug console.")]
        [SerializeField] private bool useDebugSettings = true;
        public const string DEBUG_USE_OVERRIDES = "cameraUseOverrides";

        [Tooltip("Maximum speed at which the camera will move when being bumped by dragging an object.")]
        [SerializeField] private float maxBumpSpeed = 1.0f;
        public const string DEBUG_MAX_BUMP_SPEED = "cameraMaxBumpSpeed";

        [Tooltip("Maximum time in seconds that it can take to focus on an object")]
        [SerializeField] private float maxFocusTweenDuration = 0.5f;
        public const string DEBUG_MAX_FOCUS_DURATION = "cameraMaxFocusTweenDuration";

        [Tooltip("Distance of the camera when the game intro starts")]
        [SerializeField] private float introStartDist = 1.0f;
        public const string DEBUG_INTRO_START_DIST = "camearIntroStartDist";

        [Tooltip("Distance of the camera when the game intro ends")]
        [SerializeField] private float introEndDist = 0.5f;
        public const string DEBUG_INTRO_END_DIST = "camearIntroEndDist";



        /// <summary>
        /// These two values have no console key; MaxElasticDistance becomes the clamp margin while
        /// a drag is moving the camera.
        /// </summary>
        [Header("Bounds elasticity")]

        [Tooltip("The furthest the camera can go past the bounds when dragging.")]
        [SerializeField] private float maxElasticDistance = 5;

        [Tooltip("The time the camera will take to return to the bounds at max distance.")]
        [SerializeField] private float elasticSnapTime = 0.3f;

        [Header("Drag")]

        [Tooltip("Scalar for drag speed.")]
        [SerializeField] private float dragAngleCutoff = 30;
        public const string DEBUG_DRAG_ANGLE_CUTOFF = "cameraDragAngleCutoff";

        [Tooltip("The amount by which the camera slows down when a drag ends.")]
        [SerializeField] private float dragFriction = 0.65f;
        public const string DEBUG_DRAG_FRICTION = "cameraDragFriction";

        [Tooltip("Scalar for the time of the fling tween.")]
        [SerializeField] private float dragFlingTimeMod = .1f;
        public const string DEBUG_DRAG_FLING_TIME_MOD = "cameraDragFlingTimeMod";

        [Tooltip("The slowest time the fling tween can take.")]
        [SerializeField] private float minDragFlingTime = .3f;
        public const string DEBUG_MIN_DRAG_FLING_TIME = "cameraMinDragFlingTime";


        [Header("Pinch")]

        [Tooltip("The amount by which the camera slows down when a pinch ends.")]
        [SerializeField] private float pinchFriction = 0.65f;
        public const string DEBUG_PINCH_FRICTION = "cameraPinchFriction";

        [Tooltip("Scales pinch zoom.")]
        [SerializeField] private float pinchZoomSpeed = 5;
        public const string DEBUG_PINCH_ZOOM_SPEED = "cameraPinchZoomSpeed";

        [Tooltip("Scalar for the time of the pinch fling tween.")]
        [SerializeField] private float pinchFlingTimeMod = 1.0f;
        public const string DEBUG_PINCH_FLING_TIME_MOD = "cameraPinchFlingTimeMod";

        [Tooltip("Amount of time after a pinch stop that the game will do a pinch fling vs a drag fling.")]
        [SerializeField] private float pinchCompleteDelay = 0.5f;
        public const string DEBUG_PINCH_COMPLETE_DELAY = "cameraPinchCompleteDelay";


        /// <summary>
        /// In GetWorldBounds each offset is added on its own side together with the caller's
        /// offsetMod, so a positive value enlarges the box on that side.
        /// </summary>
        [Header("Camera bounds offsets (positive = away from center)")]

        [Tooltip("left offset.")]
        [SerializeField] private float leftOffset = 0;
        public const string DEBUG_LEFT_OFFSET = "cameraLeftOffset";

        [Tooltip("top offset.")]
        [SerializeField] private float topOffset = 0;
        public const string DEBUG_TOP_OFFSET = "cameraTopOffset";

        [Tooltip("right offset.")]
        [SerializeField] private float rightOffset = 0;
        public const string DEBUG_RIGHT_OFFSET = "cameraRightOffset";

        [Tooltip("bottom offset.")]
        [SerializeField] private float bottomOffset = 0;
        public const string DEBUG_BOTTOM_OFFSET = "cameraBottomOffset";

        #endregion






        /// <summary>
        /// Starts at the world origin with no tween: omitting the duration makes SetLookAtPosition
        /// treat the move as immediate.
        /// </summary>
        public override void Start()
        {
            base.Start();

            ActiveInstance = this;
            SetLookAtPosition(Vector3.zero);

            // Bump divides by xMax and yMax of this rect, which equal the screen width and height
            // because it starts at 0,0.
            screenRect = new Rect(0, 0, Screen.width, Screen.height);
        }

        /// <summary>
        /// Order matters: the follow target can change the look-at tween first, and UpdateTransform
        /// then applies the tween value in the same frame.
        /// </summary>
        public override void Update()
        {
            // automatically call FocusOnTarget on update if we are following an object
            if (followGameObject != null)
            {
                // Runs every frame while a follow object is set, with -1 passed as the distance
                // argument.
                FocusOnTarget(followGameObject, -1);
            }

            // Assigns only on change, so a console toggle of the orthographic flag takes effect on
            // the next frame.
            if (Camera.orthographic != UseOrthographic)
            {
                Camera.orthographic = UseOrthographic;
            }

            UpdateTransform();
        }

        /// <summary>
        /// Updates the cached transform.
        /// </summary>
        public void UpdateTransform()
        {
            // Returns before the near clip plane and the zoom controller are touched when no
            // look-at tween exists yet.
            if (lookAtTween == null)
                return;

            // The transform position always comes from the tween, so writing the position directly
            // is overwritten on the next update.
            cachedTransform.position = lookAtTween.Value;

            if (Camera.nearClipPlane != NearClipPlane)
            {
                Camera.nearClipPlane = NearClipPlane;
            }

            // Runs after the position is set, so the zoom controller works from this frame's
            // look-at point.
            cameraZoomController.UpdateDistance();
        }


        /// <summary>
        /// Raycast from screenPosition to point on the ground plane
        /// </summary>
        public override Vector3 Raycast(Vector2 screenPosition, Vector3 defaultPosition, float distanceForCast = -1)
        {
            // Saves T so that a cast at another zoom level can put it back before returning.
            var oldT = cameraZoomController.T;
            // -1 means cast from the current zoom. Any other value moves the zoom there instantly
            // (duration 0) so ScreenPointToRay uses that camera pose.
            if (distanceForCast != -1)
            {
                cameraZoomController.UpdateTransform(distanceForCast, 0);
            }

            // Horizontal ground plane through this transform's position, which is the current
            // look-at point.
            var plane = new Plane(Vector3.up, this.transform.position);

            var cameraRay = Camera.ScreenPointToRay(screenPosition);

            // Restores the saved zoom right after the ray is built, so the temporary pose never
            // reaches a rendered frame.
            if (distanceForCast != -1)
            {
                cameraZoomController.UpdateTransform(oldT, 0);
            }

            float distance;
            // Plane.Raycast fails when the ray is parallel to the plane or points away from it,
            // and then the caller's fallback is returned.
            if (!plane.Raycast(cameraRay, out distance))
            {
                return defaultPosition;
            }
            else
            {
                return cameraRay.origin + (cameraRay.direction * distance);
            }
        }

        #region Public Accessors

        /// <summary>
        /// Reads T from the zoom controller. The setter tweens over DefaultTweenDuration and clamps
        /// to 0..1 through SetCameraDistance.
        /// </summary>
        public override float Distance
        {
            get
            {
                return cameraZoomController.T;
            }
            set
            {
                SetCameraDistance(value, DefaultTweenDuration);
            }
        }

        public float JiggleAmount
        {
            get
            {
                return cameraZoomController.JiggleAmount;
            }
        }

        /// <summary>
        /// The getter returns the tween's current, possibly mid-tween, value. The setter moves with
        /// DefaultTweenDuration and the non-drag clamp margin of 1.
        /// </summary>
        public Vector3 LookAtPosition
        {
            get
            {
                return lookAtTween.Value;
            }
            set
            {
                SetLookAtPosition(value, DefaultTweenDuration);
            }
        }

        #endregion

        /// <summary>
        /// Sets the camera distance. 
        /// </summary>
        public override void SetCameraDistance(float targetDistance, float duration, bool clampToScroll = false, bool rubberbandOnComplete = false)
        {
            // Distance is normalized: for example, 1.3 becomes 1 and -0.2 becomes 0 before SetT
            // gets it.
            if (targetDistance != Mathf.Clamp01(targetDistance))
            {
                targetDistance = Mathf.Clamp01(targetDistance);
            }

            cameraZoomController.SetT(targetDistance, duration, clampToScroll, rubberbandOnComplete);
        }

        /// <summary>
        /// Sets the look at position with a possible tween.
        /// </summary>
        public void SetLookAtPosition(Vector3 position, float duration = -1f, bool setStart = false, bool isDrag = false, TweenValue<Vector3>.EaseFunctionDelegate easeDelegate = null)
        {
            // Lazily creates the tween, so this method is also what initializes the camera from
            // Start.
            if (lookAtTween == null)
            {
                lookAtTween = new TweenVector();
            }

            // A duration of about 0 is treated as an immediate move by forcing setStart, which is
            // passed to SetEndValue.
            if (!setStart && Mathf.Approximately(duration, 0))
            {
                setStart = true;
            }

            // -1 is the default: it is immediate as well, and the duration is normalized to 0
            // before it reaches the tween.
            if (duration == -1)
            {
                setStart = true;
                duration = 0;
            }

            if (easeDelegate == null)
            {
                easeDelegate = lookAtTween.EaseOutQuad;
            }

            // A drag may overshoot the bounds by MaxElasticDistance (5 by default). Every other
            // move gets a margin of 1 beyond the offset bounds.
            float clampOffset = isDrag ? MaxElasticDistance : 1;
            position = ClampPointToBounds(position, clampOffset);

            lookAtTween.Duration = duration;
            lookAtTween.EaseFunction = easeDelegate;
            // Duration and easing are assigned before SetEndValue so that the new end value starts
            // with these settings.
            lookAtTween.SetEndValue(position, setStart);

            // Applies the new value right away instead of waiting for the next Update.
            UpdateTransform();
        }

        #region Boundaries

        /// <summary>
        /// Clamps the point to the bounds of the world in world coordinates
        /// </summary>
        public Vector3 ClampPointToBounds(Vector3 point, float offsetMod = 0, bool useClosestPoint = false)
        {
            // The bounds are recomputed on every call from the current world and the current
            // offsets.
            var bounds = GetWorldBounds(offsetMod);

            // A point already inside, including the y limits of ±5 from the box's height of 10, is
            // returned unchanged.
            if (bounds.Contains(point))
                return point;

            // Returns the nearest point on the box.
            if (useClosestPoint)
                return bounds.ClosestPoint(point);

            float distance;

            // Otherwise the result lies on the line through the world origin and the point, at the
            // distance Bounds.IntersectRay reports for a ray from the origin along -point.
            var ray = new Ray(Vector3.zero, -1 * point);

            bounds.IntersectRay(ray, out distance);

            return ray.GetPoint(distance);
        }

        /// <summary>
        /// Determines if a point is within the world camera bounds
        /// </summary>
        public bool IsPointInBounds(Vector3 point, float offsetMod = 0)
        {
            var bounds = GetWorldBounds(offsetMod);

            return bounds.Contains(point);
        }

        /// <summary>
        /// Without a loaded world, a 500-unit square around the origin is used. Its height is
        /// negative, so yMin is the top edge at +250 and yMax is the bottom edge at -250. With
        /// offsetMod 1 and zero offsets the edges become -251, 251, 251 and -251, giving a centre
        /// of (0,0,0) and a size of (502,10,502).
        /// </summary>
        private Bounds GetWorldBounds(float offsetMod = 0)
        {
            Rect worldSize;

            if (WorldManager.CurrentWorld != null)
            {
                worldSize = WorldManager.CurrentWorld.WorldSize;
            }
            else
            {
                const float size = 500;
                const float HALF = size * 0.5f;
                worldSize = new Rect(-HALF, HALF, size, -size);
            }

            // The Rect setters each move one edge and keep the opposite edge, so each side is
            // adjusted independently.
            worldSize.xMin -= LeftOffset + offsetMod;
            worldSize.xMax += RightOffset + offsetMod;
            worldSize.yMax -= BottomOffset + offsetMod;
            worldSize.yMin += TopOffset + offsetMod;

            var boundsCenter = worldSize.center;

            // Rect y maps to world z. The depth is -size.y, which is positive for a rect whose
            // height is negative like the fallback one.
            return new Bounds(new Vector3(boundsCenter.x, 0, worldSize.center.y),
                              new Vector3(worldSize.size.x, 10, -worldSize.size.y));
        }

        #endregion

        /// <summary>
        /// Sets the camera distance to approximately snap to a nice scroll position. 
        /// </summary>
        public void SnapDistanceToScroll()
        {
            // Delegates to the zoom controller; the look-at position is left unchanged.
            cameraZoomController.SnapToScroll();
        }

        #region Focus

        /// <summary>
        /// Determines if the camera should bump when dragging an egg to the edge of the screen, and moves the camera if necessary
        /// </summary>
        /// <returns>True if the camera is bumping</returns>
        public bool Bump(Vector2 screenPosition)
        {
            // Turns the pixel position into screen fractions, for example x 150 on a 1000-wide
            // screen gives 0.15.
            float percentWidth = screenPosition.x / screenRect.xMax;
            float percentHeight = screenPosition.y / screenRect.yMax;

            float xMod = 0;
            float yMod = 0;

            // works like a thumb stick - the furter the dragged object is towards the edge of the screen
            // the faster the camera will bump
            if (percentWidth <= horizontalBumpExents.min)
            {
                // On the left, pw 0.15 gives 1-pw 0.85, and InverseLerp(0.7,1,0.85) gives xMod
                // 0.5; pw 0 gives 1. Both extent ranges (0.3–0.7 and 0.2–0.7) are used this way.
                xMod = Mathf.InverseLerp(1.0f - horizontalBumpExents.min, 1.0f, 1.0f - percentWidth);
            }
            else if (percentWidth >= horizontalBumpExents.max)
            {
                // The right side mirrors the left with a negative sign, so pw 0.85 gives xMod
                // -0.5.
                xMod = -Mathf.InverseLerp(horizontalBumpExents.max, 1.0f, percentWidth);
            }

            if (percentHeight <= verticalBumpExents.min)
            {
                yMod = Mathf.InverseLerp(1.0f - verticalBumpExents.min, 1.0f, 1.0f - percentHeight);
            }
            else if (percentHeight >= verticalBumpExents.max)
            {
                yMod = -Mathf.InverseLerp(verticalBumpExents.max, 1.0f, percentHeight);
            }

            // Between the extents both mods stay 0: the camera does not move and false is
            // returned.
            if (xMod != 0 || yMod != 0)
            {
                // With MaxBumpSpeed 1, radialSpeed is 1.0 at Distance 0 and 0.5 at Distance 1.
                var maxRadialSpeed = MaxBumpSpeed * 0.5f;
                var radialSpeed = maxRadialSpeed + maxRadialSpeed * (1.0f - Distance);

                // Forward is flattened onto the ground plane so that a vertical bump does not
                // change height.
                var forward = cam.transform.forward;
                forward.y = 0;
                forward.Normalize();

                // A positive xMod moves the look-at along -right, and a negative one along +right.
                // The same holds for yMod along the flattened forward vector, and the step size is
                // fixed per call.
                var targetPosition = LookAtPosition +
                                        xMod * radialSpeed * (-cachedTransform.right) +
                                        yMod * radialSpeed * (-forward);


                // Goes through the setter, so the target is clamped with margin 1 and tweened over
                // DefaultTweenDuration.
                LookAtPosition = targetPosition;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts focusing on a target. Optionally adjusts the camera's distance.
        /// </summary>
        public override void FollowTarget(GameObject targetGameObject, float followDistance = -1, float timeToReachTarget = -1)
        {
            base.FollowTarget(targetGameObject, followDistance, timeToReachTarget);

            // set the camera follow distance
            if (!Mathf.Approximately(followDistance, -1))
            {
                // Zoom changes only when a distance is given, and it uses the Distance setter's
                // default tween duration.
                Distance = followDistance;
            }
        }


        /// <summary>
        /// Moves to the target position, optionally adjusting target distance.
        /// </summary>
        public override void FocusOnTarget(Vector3 targetWorldPosition, float targetDistance = -1, float duration = -1)
        {
            // set up duration to focus
            if (Mathf.Approximately(duration, -1))
            {
                // -1 becomes MaxFocusTweenDuration (0.5 by default), so focusing tweens unless a
                // duration of 0 is passed.
                duration = MaxFocusTweenDuration;
            }

            // zoom camera
            if (!Mathf.Approximately(targetDistance, -1))
            {
                // Zoom and look-at share one duration, so both finish together.
                SetCameraDistance(targetDistance, duration);
            }

            SetLookAtPosition(targetWorldPosition, duration);
        }

        /// <summary>
        /// Repositions the camera based on the UIWidget and its location in world space.
        /// worldTarget should represent the center of where the UI group will be.
        /// </summary>
        /// <param name="worldTarget">World target.</param>
        /// <param name="overlayWidget">Overlay widget.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="cameraDistance">Camera distance.</param>
        public override void RepositionForUIOverlay(Vector3 worldTarget, UIWidget overlayWidget, float duration = -1, float cameraDistance = -1)
        {
            // The same -1 duration is passed on to SetLookAtPosition, which treats it as an
            // immediate move rather than a focus tween.
            var offset = GetDistanceBetweenCameraAndOverlayTarget(worldTarget, overlayWidget, cameraDistance);

            // move the camera LookAt position by the same offset so that it stays centered on the screen
            SetLookAtPosition(LookAtPosition + offset, duration);
        }


        #endregion


        /// <summary>
        /// Copies the look and movement parameters from another camera. If a BaseCamera is passed in, the camera
        /// will be positioned so that it stays within the bounds of the passed in camera.
        /// </summary>
        public override void CopyFrom(BaseCamera other, BaseCamera stayWithinBoundsCamera)
        {
            // Copies position, pitch only (yaw and roll are zeroed) and field of view from the
            // previous camera.
            CachedTransform.position = other.CachedTransform.position;
            Camera.transform.position = other.Camera.transform.position;
            Camera.transform.localRotation = Quaternion.Euler(new Vector3(other.Camera.transform.localEulerAngles.x, 0, 0)); //only take X because Y is for our scene object positions
            Camera.fieldOfView = other.Camera.fieldOfView;

            // Zeroes the camera's local x and subtracts the resulting world shift from
            // CachedTransform. If the camera is a child of CachedTransform, this returns it to its
            // earlier world position.
            var oldPosition = Camera.transform.position;
            Camera.transform.localPosition = new Vector3(0, Camera.transform.localPosition.y, Camera.transform.localPosition.z);
            var deltaOffset = Camera.transform.position - oldPosition;
            CachedTransform.position = CachedTransform.position - deltaOffset; //flip due to inversion for moving the camera and having the world position the exact same

            // get the distance factor so we can match the pitch
            var pitch = Camera.transform.localEulerAngles.x;

            // To match the copied pitch, the loop samples scroll values below ScrollMax in steps
            // of 0.01 and keeps the first one whose curve pitch is closest. A range of 0 to 1
            // gives about 100 samples; if the minimum is not below the maximum, the loop does not
            // run and ScrollMin is used.
            var minScroll = cameraZoomController.ScrollMin;
            var maxScroll = cameraZoomController.ScrollMax;

            var increment = 0.01f;
            float closestScroll = minScroll;
            float minPitchDistance = float.MaxValue;
            // The strict < keeps the earliest sample when several sit at the same pitch distance.
            for (float scroll = minScroll; scroll < maxScroll; scroll += increment)
            {
                var compPitch = Mathf.Lerp(cameraZoomController.NearPitch, cameraZoomController.FarPitch, cameraZoomController.PitchCurve.Evaluate(scroll));
                var pitchDelta = Mathf.Abs(pitch - compPitch);

                if (pitchDelta < minPitchDistance)
                {
                    closestScroll = scroll;
                    minPitchDistance = pitchDelta;
                }
            }

            // set new camera position
            SetLookAtPosition(CachedTransform.position, 0, true);

            // force sync of camera zoom using scrol
            cameraZoomController.SetT(Mathf.Clamp(closestScroll, cameraZoomController.ScrollMin, cameraZoomController.ScrollMax), 0);
        }

        /// <summary>
        /// Clamps the absolute values of the position offset, rotation, and FOV of the camera to the world bounds.
        /// </summary>
        /// <param name="target">The target position.</param>
        /// <param name="targetPositionOffset">The target position offset.</param>
        /// <param name="finalPositionOffset">Final position offset.</param>
        /// <param name="finalEulerAngles">Final euler angles.</param>
        /// <param name="finalFov">Final fov.</param>
        public void ClampValuesToBounds(Vector3 target, Vector3 targetPositionOffset, out Vector3 finalPositionOffset, out Vector3 finalEulerAngles, out float finalFov)
        {
            // store old values
            var curTarget = CachedTransform.position;
            // Records the look-at position and zoom so that this query can restore them
            // afterwards.
            var curDistance = cameraZoomController.T;

            // set up new values for checking
            SetLookAtPosition(target);
            // Computes the zoom T whose camera offset corresponds to targetPositionOffset at the
            // clamped target, then applies it directly to the transform.
            var reverseLerpOnBounds = cameraZoomController.ReverseEvaluateFromTargetWorldPosition(target, target + targetPositionOffset);
            cameraZoomController.UpdateTransform(reverseLerpOnBounds);

            // record camera attributes at new values
            finalPositionOffset = cameraZoomController.transform.localPosition;
            // The outputs are read while the temporary pose is applied, so they describe the
            // camera at the target and not the live view.
            finalEulerAngles = cameraZoomController.transform.localEulerAngles;
            finalFov = Camera.fieldOfView;

            // restore old values
            SetLookAtPosition(curTarget);
            // Restoring with SetLookAtPosition(curTarget) is immediate, so any look-at tween still
            // running ends at the current position. The zoom is reset and applied at once.
            cameraZoomController.SetT(curDistance, 0);
            cameraZoomController.UpdateTransform(curDistance);
        }


        /// <summary>
        /// Returns a value between 0 and 1 depending on the current zoom level.
        /// </summary>
        /// <returns>The normalized zoom level.</returns>
        public float GetNormalizedZoomLevel()
        {
            // InverseLerp clamps the result: with a scroll range of 0.2–0.8, T 0.5 gives 0.5 and T
            // 0.9 gives 1.
            return Mathf.InverseLerp(cameraZoomController.ScrollMin, cameraZoomController.ScrollMax, cameraZoomController.T);
        }

        #region TWEEN FUNCTIONS

        public TweenValue<Vector3>.EaseFunctionDelegate EastOutQrt
        {
            get
            {
                // Creates the tween if needed, so the ease delegate can be fetched before Start.
                // The delegate belongs to that same tween instance.
                if (lookAtTween == null)
                {
                    lookAtTween = new TweenVector();
                }
                return lookAtTween.EastOutQrt;
            }
        }

        #endregion

        #region DEBUG CONSOLE FUNCTIONS

        /// <summary>
        /// Requires the serialized flag, an existing console instance, and the console override
        /// key, which defaults to false. Every overridable property below checks this before it
        /// touches the console.
        /// </summary>
        public bool UseDebugSettings
        {
            get
            {
                return useDebugSettings && DebugConsole.DebugConsole.Instance != null && DebugConsole.DebugConsole.Instance.GetConsoleBool(DEBUG_USE_OVERRIDES, false);
            }
        }

        private bool UseOrthographic
        {
            get
            {
                return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleBool(DEBUG_USE_ORTHO, useOrthographic) : useOrthographic;
            }
        }

        public float NearClipPlane
        {
            get
            {
                return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_NEAR_CLIP, nearClipPlane) : nearClipPlane;
            }
        }

        public float DefaultTweenDuration
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_DEFAULT_TWEEN_DUR, defaultTweenDuration) : defaultTweenDuration; }
        }


        /// <summary>
        /// RangeAttribute serves only as a min/max pair of screen fractions. Bump treats positions
        /// outside min..max as edge zones, here 0.3 and 0.7 horizontally.
        /// </summary>
        private RangeAttribute horizontalBumpExents = new RangeAttribute(0.3f, 0.7f);

        private RangeAttribute verticalBumpExents = new RangeAttribute(0.2f, 0.7f);


        /// <summary>
        /// Scales how far each Bump call moves the look-at point; see the radialSpeed example in
        /// Bump.
        /// </summary>
        public float MaxBumpSpeed
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_MAX_BUMP_SPEED, maxBumpSpeed) : maxBumpSpeed; }
        }


        /// <summary>
        /// Used as FocusOnTarget's duration when none is given.
        /// </summary>
        public float MaxFocusTweenDuration
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_MAX_FOCUS_DURATION, maxFocusTweenDuration) : maxFocusTweenDuration; }
        }

        public float IntroStartDist
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_INTRO_START_DIST, introStartDist) : introStartDist; }
        }

        public float IntroEndDist
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_INTRO_END_DIST, introEndDist) : introEndDist; }
        }


        public float DragAngleCutoff
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_DRAG_ANGLE_CUTOFF, dragAngleCutoff) : dragAngleCutoff; }
        }

        public float DragFriction
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_DRAG_FRICTION, dragFriction) : dragFriction; }
        }

        public float DragFlingTimeMod
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_DRAG_FLING_TIME_MOD, dragFlingTimeMod) : dragFlingTimeMod; }
        }

        public float MinDragFlingTime
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_MIN_DRAG_FLING_TIME, minDragFlingTime) : minDragFlingTime; }
        }

        public float PinchFriction
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_PINCH_FRICTION, pinchFriction) : pinchFriction; }
        }

        public float PinchZoomSpeed
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_PINCH_ZOOM_SPEED, pinchZoomSpeed) : pinchZoomSpeed; }
        }

        public float PinchFlingTimeMod
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_PINCH_FLING_TIME_MOD, pinchFlingTimeMod) : pinchFlingTimeMod; }
        }

        public float PinchCompleteDelay
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_PINCH_COMPLETE_DELAY, pinchCompleteDelay) : pinchCompleteDelay; }
        }


        /// <summary>
        /// Returns the serialized value directly, with no console override.
        /// </summary>
        public float MaxElasticDistance
        {
            get { return maxElasticDistance; }
        }

        public float ElasticSnapTime
        {
            get { return elasticSnapTime; }
        }


        public float LeftOffset
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_LEFT_OFFSET, leftOffset) : leftOffset; }
        }

        public float TopOffset
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_TOP_OFFSET, topOffset) : topOffset; }
        }

        public float RightOffset
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_RIGHT_OFFSET, rightOffset) : rightOffset; }
        }

        public float BottomOffset
        {
            get { return UseDebugSettings ? DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_BOTTOM_OFFSET, bottomOffset) : bottomOffset; }
        }

        #endregion
    }

}
