/*
 * Base for commands that put a set of buildings under management: it reads the target building ids
 * and camera focus settings from the command data, then can focus the camera on those buildings.
 * Start disables every collider before it validates the ids, so FailedComplete can hand them back
 * through ReturnCollidersToPreviousState. Subclasses call FocusOnBuildings to move the camera, and
 * they call BuildingsExist to learn whether any target building is still present.
 */
using System.Collections.Generic;
using Core;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.Command
{
    public class BaseManageBuildingCommand : BaseCameraModifierCommand
    {
        public const string ALLOW_EXIT_KEY = "allow-exit";
        public const string FOCUS_DURATION_KEY = "focus-duration";
        public const string FOCUS_DISTANCE_KEY = "focus-distance";

        /// <summary>
        /// Filled from the comma-separated building-ids parameter by Start or AutoRun;
        /// FocusOnBuildings and BuildingsExist both read it.
        /// </summary>
        protected string[] buildingIds;
        protected bool allowExitingManagement;
        /// <summary>
        /// These stay at -1 until Start runs. After that they hold the command's own focus values,
        /// or the inherited distance and duration when the data leaves those keys out.
        /// </summary>
        protected float focusDistance = -1f;
        protected float focusDuration = -1f;

        public BaseManageBuildingCommand() : base() { }

        public override void Start()
        {
            base.Start();

            // Start runs base.Start first, so the inherited duration and distance fallbacks are
            // already in place.
            focusDuration = gs.data.Data.Opt<float>(data, FOCUS_DURATION_KEY, duration);
            focusDistance = gs.data.Data.Opt<float>(data, FOCUS_DISTANCE_KEY, distance);

            // Disabling all colliders ahead of time here
            action.DisableAllColliders();

            // The ids are checked only after the colliders are disabled. That way the failure path
            // below always has a collider state to restore.
            buildingIds = SplitParamOnCommas(BUILDING_IDS_KEY);
            if (buildingIds == null || buildingIds.Length == 0)
            {
                BaseCommand.logger.Error("Missing building ids");
                FailedComplete();
                return;
            }

            // This line is reached only when ids were found; on failure the method returns first
            // and the flag keeps its default.
            allowExitingManagement = gs.data.Data.Opt<bool>(data, ALLOW_EXIT_KEY, false);
        }

        public override void AutoRun()
        {
            // AutoRun parses the ids again because Start does not run on this path.
            buildingIds = SplitParamOnCommas(BUILDING_IDS_KEY);
            if (buildingIds == null || buildingIds.Length == 0)
            {
                BaseCommand.logger.Error("Missing building ids");
                return;
            }
        }

        protected void FocusOnBuildings()
        {
            List<GameObject> buildingTargets = GetBuildingTargets(buildingIds);
            // If the camera cannot focus on the targets, the command completes at once and does
            // not wait.
            bool focusSucceeded = TryFocusOnTargets(buildingTargets, focusDistance, focusDuration);
            if (!focusSucceeded)
            {
                Complete();
                return;
            }

            // After the focus has had focusDuration seconds to run, OnFocusComplete switches back
            // to the "world" camera.
            DelayedCallController.DelayCall(focusDuration, OnFocusComplete, false);
        }

        private void OnFocusComplete()
        {
            CameraManager.SwitchActiveCamera("world", null);
        }

        protected bool BuildingsExist()
        {
            // This is true when at least one of the ids still resolves to a building, so partly
            // cleared sets still count as existing.
            return BuildingManager.GetBuildings(buildingIds).Count > 0;
        }

        protected virtual void FailedComplete()
        {
            // This command always disables all colliders, let's re-enable all colliders we previously
            // disabled.
            action.ReturnCollidersToPreviousState();

            Complete();
        }
    }
}
