/*
 * A free-moving debug camera that pans, moves along its view, rotates with limited pitch and
 * changes field of view, and can return to its starting pose or copy the world camera. Awake
 * records the starting pose, sets the static ActiveInstance and switches the object off. Init
 * finds a DebugCameraUI under "UI Root" once. It then re-initialises that UI with this camera on
 * every SetActive, Reset and SetToWorldCamera, so the UI's slider follows the current field of
 * view.
 */
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class DebugCamera : MonoBehaviour
    {
        /// <summary>
        /// Set by whichever instance ran Awake last, so with several instances only the latest is
        /// referenced.
        /// </summary>
        public static DebugCamera ActiveInstance;

        private Transform cachedTransform;
        private Camera localCamera;
        private DebugCameraUI debugCameraUI;

        private RangeAttribute fovRange = new RangeAttribute(1, 179);

        //Initial state
        private Quaternion origRotation;
        private Vector3 origPosition;
        private float origFieldOfView;

        public RangeAttribute FOVRange
        {
            get
            {
                return fovRange;
            }
        }
        public Transform CachedTransform
        {
            get
            {
                return cachedTransform;
            }
        }
        public Camera Camera
        {
            get
            {
                // Fetched lazily from cachedTransform, which only Awake assigns, so the getter
                // needs Awake to have run.
                if (localCamera == null)
                {
                    localCamera = cachedTransform.GetComponent<Camera>();
                }

                return localCamera;
            }
        }

        public DebugCameraUI DebugCameraUI
        {
            get
            {
                return debugCameraUI;
            }
        }

        public void Awake()
        {
            ActiveInstance = this;
            cachedTransform = transform;
            origPosition = cachedTransform.position;
            origRotation = cachedTransform.rotation;
            origFieldOfView = Camera.fieldOfView;

            SetActive(false);
        }

        public void SetActive(bool active)
        {
            Init();

            gameObject.SetActive(active);

            if (debugCameraUI != null)
            {
                debugCameraUI.SetActive(active);
            }
        }

        public void Init()
        {
            if (debugCameraUI == null)
            {
                GameObject kittyCanvasObj = GameObject.Find("UI Root");
                if (kittyCanvasObj != null)
                {
                    // The true argument lets the search find the UI even while it is inactive.
                    debugCameraUI = kittyCanvasObj.transform.GetComponentInChildren<DebugCameraUI>(true);
                }
            }

            if (debugCameraUI != null)
            {
                debugCameraUI.Init(this);
            }
        }

        public void Reset()
        {
            cachedTransform.position = origPosition;
            cachedTransform.rotation = origRotation;
            Camera.fieldOfView = origFieldOfView;

            Init();
        }

        public void SetToWorldCamera()
        {
            cachedTransform.position = WorldCamera.ActiveInstance.Camera.transform.position;
            cachedTransform.rotation = WorldCamera.ActiveInstance.Camera.transform.rotation;
            Camera.fieldOfView = WorldCamera.ActiveInstance.Camera.fieldOfView;
            Init();
        }

        public void Zoom(float delta)
        {
            const float FACTOR = 0.5f;

            // Moves along the view direction. With FACTOR 0.5, a delta of 4 moves 2 units forward,
            // and a negative delta moves backward.
            cachedTransform.position += cachedTransform.forward * delta * FACTOR;
        }

        public void MoveBy(Vector2 delta)
        {
            cachedTransform.position += delta.x * cachedTransform.right + delta.y * cachedTransform.up;
        }

        public void RotateBy(Vector2 delta)
        {
            Quaternion yaw = Quaternion.AngleAxis(-delta.x, Vector3.up);
            Quaternion pitch = Quaternion.AngleAxis(delta.y, Vector3.right);

            // Both rotations apply in local space. The pitch of the result is then clamped to
            // -80..80 degrees and its roll forced to zero, so the camera cannot flip over or bank.
            Quaternion rotation = cachedTransform.rotation * pitch * yaw;
            float x = ClampAngle(rotation.eulerAngles.x, -80, 80);
            rotation = Quaternion.Euler(x, rotation.eulerAngles.y, 0);
            cachedTransform.rotation = rotation;
        }

        /// <summary>
        /// eulerAngles reports 0..360, so a range that straddles zero needs the angle shifted
        /// first. For example, 350 with -80..80 becomes -10 and is returned as is. 200 becomes
        /// -160, is still out of range, and snaps to -80 because that bound is nearer (DeltaAngle
        /// 80 against 120).
        /// </summary>
        static float ClampAngle(float angle, float min, float max)
        {
            if (min < 0 && max > 0 && (angle > max || angle < min))
            {
                angle -= 360;
                if (angle > max || angle < min)
                {
                    if (Mathf.Abs(Mathf.DeltaAngle(angle, min)) < Mathf.Abs(Mathf.DeltaAngle(angle, max)))
                    {
                        return min;
                    }
                    return max;
                }
            }
            else if (min > 0 && (angle > max || angle < min))
            {
                angle += 360;
                if (angle > max || angle < min)
                {
                    if (Mathf.Abs(Mathf.DeltaAngle(angle, min)) < Mathf.Abs(Mathf.DeltaAngle(angle, max)))
                    {
                        return min;
                    }
                    return max;
                }
            }
            if (angle < min)
            {
                return min;
            }
            else if (angle > max)
            {
                return max;
            }
            else
            {
                return angle;
            }
        }

        public void SetFOV(float normalizedFOV)
        {
            // With the 1..179 range, 0.5 gives 90 degrees; Mathf.Lerp clamps values outside 0..1.
            Camera.fieldOfView = Mathf.Lerp(fovRange.min, fovRange.max, normalizedFOV);
        }

        /// <summary>
        /// Intersects the screen ray with the world plane y = 0 and returns the hit point. It
        /// returns defaultPosition when the ray is parallel to the plane or points away from it.
        /// </summary>
        public Vector3 Raycast(Vector2 screenPosition, Vector3 defaultPosition)
        {
            Plane plane = new Plane(Vector3.up, 0f);
            Ray ray = Camera.ScreenPointToRay(screenPosition);

            float distance;

            if (!plane.Raycast(ray, out distance))
            {
                return defaultPosition;
            }

            return ray.origin + ray.direction * distance;
        }
    }
}
