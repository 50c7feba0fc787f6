/*
 * Reads camera settings from the command's data on Start, switches the active camera, and on
 * Complete switches back and restores the quest log colliders it disabled. Derived commands call
 * the focus and follow helpers between those two calls, so Start must run first to fill the fields
 * they read. Each helper branches on whether the active camera is a WorldCamera, which takes a
 * distance and duration, or a NarrativeCamera, which takes position and rotation offsets, fov and
 * duration. The offset and fov fields are shared state that clamping can overwrite, so later
 * helper calls see the clamped values.
 */
using gs;
using Core;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Kitty.Command
{
    public class BaseCameraModifierCommand : BaseCommand
    {
        /// <summary>
        /// A string representation of one of the keys in the Camera enum.
        /// </summary>
        public const string SWITCH_TO_CAMERA_KEY = "switch-to-camera";
        /// <summary>
        /// A string representation of one of the keys in the Camera enum.
        /// </summary>
        public const string RETURN_TO_CAMERA_KEY = "return-to-camera";
        /// <summary>
        /// The two offset values arrive as strings and are turned into vectors by
        /// MathUtils.TryParseVector in Start.
        /// </summary>
        public const string POSITION_OFFSET_KEY = "position-offset";
        public const string ROTATION_OFFSET_KEY = "rotation-offset";
        public const string FOV_KEY = "fov";

        /// <summary>
        /// Start passes the current field value as the fallback, so these stay null when the data
        /// omits them, and an empty or null value means no camera switch.
        /// </summary>
        protected string switchToCamera;
        protected string returnToCamera;
        /// <summary>
        /// Left at Vector3.zero when the data has no offset key.
        /// </summary>
        protected Vector3 positionOffset;
        protected Vector3 rotationOffset;

        // These need to be defaulted to -1 so we can tell we are using the defaults established in each camera class
        protected float duration = -1f;
        protected float distance = -1f;
        protected float fov = -1f;

        public override void Start()
        {
            if (WorldUI.Instance != null)
            {
                // Disable the collider buttons on the UI to prevent clicking during the interactions/animations/commands
                WorldUI.Instance.QuestLogView.DisableColliders();
            }

            // Assign our data from the commands data object
            switchToCamera = gs.data.Data.Opt(data, SWITCH_TO_CAMERA_KEY, switchToCamera);
            returnToCamera = gs.data.Data.Opt(data, RETURN_TO_CAMERA_KEY, returnToCamera);
            duration = gs.data.Data.Opt(data, DURATION_KEY, -1f);
            distance = gs.data.Data.Opt(data, DISTANCE, -1f);
            // Unlike duration and distance, fov falls back to the current camera's field of view;
            // it is read before the switch below, so it comes from the camera being left.
            fov = gs.data.Data.Opt(data, FOV_KEY, CameraManager.ActiveCamera.Camera.fieldOfView);

            string positionOffsetString = gs.data.Data.Opt<string>(data, POSITION_OFFSET_KEY, null);
            if (!string.IsNullOrEmpty(positionOffsetString))
            {
                // On a bad string the command carries on and logs the whole data object as
                // single-line JSON.
                if (!MathUtils.TryParseVector(positionOffsetString, out positionOffset))
                    logger.Warn("Could not parse value for key '{0}', data: {1}", POSITION_OFFSET_KEY, gs.data.JSON.Stringify(data, Formatting.None));
            }

            string rotationOffsetString = gs.data.Data.Opt<string>(data, ROTATION_OFFSET_KEY, null);
            if (!string.IsNullOrEmpty(rotationOffsetString))
            {
                if (!MathUtils.TryParseVector(rotationOffsetString, out rotationOffset))
                    logger.Warn("Could not parse value for key '{0}', data: {1}", ROTATION_OFFSET_KEY, gs.data.JSON.Stringify(data, Formatting.None));
            }

            if (!string.IsNullOrEmpty(switchToCamera))
            {
                CameraManager.SwitchActiveCamera(switchToCamera, returnToCamera);

                // A narrative switch with no explicit distance takes the offset's length, e.g. an
                // offset of (3, 4, 0) gives a distance of 5.
                if (switchToCamera == "narrative" && distance == -1f)
                {
                    distance = positionOffset.magnitude;
                }
            }
        }

        protected void FocusOnTarget(GameObject target)
        {
            // The type test uses whichever camera Start switched to, so the world branch ignores
            // the offsets and the narrative branch ignores distance.
            if(CameraManager.ActiveCamera is WorldCamera)
            {
                CameraManager.ActiveCamera.FocusOnTarget(target, distance, duration);
            }
            else if (CameraManager.ActiveCamera is NarrativeCamera)
            {
                if (returnToCamera == "world")
                {
                    // Clamping writes back into positionOffset, rotationOffset and fov, so a
                    // second focus call starts from the already clamped values.
                    WorldCamera.ActiveInstance.ClampValuesToBounds(target.transform.position, positionOffset, out positionOffset, out rotationOffset, out fov);
                }

                CameraManager.ActiveCamera.FocusOnTarget(target, positionOffset, rotationOffset, fov, duration);
            }
            else
            {
                logger.Error("CameraManager.ActiveCamera is null or the type is unsupported by this Command.");
            }
        }

        /// <summary>
        /// Same branching as the GameObject overload, for a fixed world position.
        /// </summary>
        protected void FocusOnTarget(Vector3 target)
        {
            if (CameraManager.ActiveCamera is WorldCamera)
            {
                CameraManager.ActiveCamera.FocusOnTarget(target, distance, duration);
            }
            else if (CameraManager.ActiveCamera is NarrativeCamera)
            {
                if (returnToCamera == "world")
                {
                    WorldCamera.ActiveInstance.ClampValuesToBounds(target, positionOffset, out positionOffset, out rotationOffset, out fov);
                }

                CameraManager.ActiveCamera.FocusOnTarget(target, positionOffset, rotationOffset, fov, duration);
            }
            else
            {
                logger.Error("CameraManager.ActiveCamera is null or the type is unsupported by this Command.");
            }
        }

        /// <summary>
        /// The world branch uses the passed distance and duration rather than the fields; the
        /// narrative branch uses the passed duration but the shared offsets and fov. Returns false
        /// only when no centroid exists, and still returns true after logging an unsupported
        /// camera.
        /// </summary>
        protected bool TryFocusOnTargets(List<GameObject> targets, float focusDistance, float focusDuration)
        {
            Vector3 targetsCentroid;
            if (!TryFindCentroidOfTargets(targets, out targetsCentroid))
                return false;

            if (CameraManager.ActiveCamera is WorldCamera)
            {
                CameraManager.ActiveCamera.FocusOnTarget(targetsCentroid, focusDistance, focusDuration);
            }
            else if (CameraManager.ActiveCamera is NarrativeCamera)
            {
                if (returnToCamera == "world")
                {
                    WorldCamera.ActiveInstance.ClampValuesToBounds(targetsCentroid, positionOffset, out positionOffset, out rotationOffset, out fov);
                }

                CameraManager.ActiveCamera.FocusOnTarget(targetsCentroid, positionOffset, rotationOffset, fov, focusDuration);
            }
            else
            {
                logger.Error("CameraManager.ActiveCamera is null or the type is unsupported by this Command.");
            }

            return true;
        }

        /// <summary>
        /// Averages the targets' positions, e.g. (0, 0, 0) and (4, 0, 2) give (2, 0, 1). A null or
        /// empty list returns false with a zero centroid.
        /// </summary>
        protected bool TryFindCentroidOfTargets(List<GameObject> targets, out Vector3 centroid)
        {
            centroid = Vector3.zero;
            if (targets == null)
                return false;

            int count = 0;
            for (int i = 0; i < targets.Count; i++)
            {
                count++;
                centroid += targets[i].transform.position;
            }

            // Guards the division so an empty list never divides by zero.
            if (count > 0)
            {
                centroid /= count;
            }

            return count > 0;
        }

        /// <summary>
        /// Returns null, never an empty list, both when no ids are given and when none resolve to a
        /// building; ids that find no building are skipped silently.
        /// </summary>
        public List<GameObject> GetBuildingTargets(string[] buildingIds)
        {
            List<GameObject> buildingTargets = null;

            if (buildingIds == null || buildingIds.Length == 0)
            {
                logger.Error("Missing building ids.");
                return null;
            }

            for (int i = 0; i < buildingIds.Length; ++i)
            {
                // Strip all whitespace from the id
                buildingIds[i] = Regex.Replace(buildingIds[i], @"\s+", string.Empty);
                BaseBuilding building = BuildingManager.GetBuilding(buildingIds[i]);
                if (building == null)
                    continue;

                // The list is created only on the first building found, which is what keeps the
                // all-missing result null.
                if (buildingTargets == null)
                {
                    buildingTargets = new List<GameObject>();
                }

                buildingTargets.Add(building.gameObject);
            }

            return buildingTargets;
        }

        /// <summary>
        /// A null target does nothing and logs nothing; unlike the focus helpers, the narrative
        /// branch does not clamp.
        /// </summary>
        protected void FollowTarget(GameObject target)
        {
            if (target != null)
            {
                if (CameraManager.ActiveCamera is WorldCamera)
                {
                    CameraManager.ActiveCamera.FollowTarget(target, distance, duration);
                }
                else if (CameraManager.ActiveCamera is NarrativeCamera)
                {
                    CameraManager.ActiveCamera.FollowTarget(target, positionOffset, rotationOffset, fov, duration);
                }
                else
                {
                    logger.Error("CameraManager.ActiveCamera is null or the type is unsupported by this Command.");
                }
            }
        }

        public override void Complete()
        {
            // Passing null as the return camera means this switch sets up no further return.
            if (!string.IsNullOrEmpty(returnToCamera))
            {
                CameraManager.SwitchActiveCamera(returnToCamera, null);
            }

            // Restores the colliders disabled in Start; the extra QuestLogView null check guards
            // the case where the view is gone by now.
            if (WorldUI.Instance != null && WorldUI.Instance.QuestLogView != null)
            {
                WorldUI.Instance.QuestLogView.ReturnCollidersToPreviousState();
            }

            // Called last so the camera and colliders are restored before the base completion
            // runs.
            base.Complete();
        }
    }
}
