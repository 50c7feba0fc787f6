/*
 * Runs the lockbox interaction for the selected building. After base setup reads the building from
 * state data, it starts a LockboxInteractionFlow on it with the world lockbox model and completes
 * when the flow raises Completed. A building that is not a LockboxBuilding logs an error and
 * completes at once.
 */
using System;
using UnityEngine;

using gs;
using gs.log;
using Core;

using gs.tween;

using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.Doobers;
using Kitty.GameStates.WorldViewer.Lockboxes;
using Kitty.Managers;


namespace Kitty.GameStates.Visit.Actions
{
    public class VisitManageLockboxBuildingAction : VisitManageBuildingAction
    {
        public const string RNG_STATE_DATA_KEY = "rng";

        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<VisitManageLockboxBuildingAction>();
        
        public VisitManageLockboxBuildingAction() {}

        public override void OnEnter()
        {
            base.OnEnter();

            LockboxBuilding lockbox = building as LockboxBuilding;

            if (lockbox == null)
            {
                logger.Error("Cannot manage a non-lockbox building with {0}", typeof(VisitManageLockboxBuildingAction));
                Complete();
                return;
            }
            
            // The random source is optional: it is read from state data under the "rng" key, and
            // null is passed when the key is absent.
            LockboxInteractionFlow flow = new LockboxInteractionFlow(lockbox, LockboxManager.WorldLockboxModel, 
                gs.data.Data.Opt<System.Random>(stateData, RNG_STATE_DATA_KEY, null));
            flow.Completed += OnLockboxFlowCompleted;
            flow.Begin();
        }

        private void OnLockboxFlowCompleted(object sender, EventArgs e)
        {
            ((LockboxInteractionFlow)sender).Completed -= OnLockboxFlowCompleted;
            Complete();
        }
    }
}
