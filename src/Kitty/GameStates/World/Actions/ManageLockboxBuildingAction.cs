using System;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.WorldViewer.Lockboxes;
using Kitty.Managers;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A tapped lockbox in the player's own world: the lockbox flow runs (its price is confirmed when it has one,
	/// then the box opens and gives its loot), and the action ends with the flow.
	/// </summary>
	public class ManageLockboxBuildingAction : ManageBuildingAction
	{
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<ManageLockboxBuildingAction>();

		private LockboxInteractionFlow flow;

		public ManageLockboxBuildingAction()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			LockboxBuilding lockbox = building as LockboxBuilding;
			if (lockbox == null || LockboxManager.WorldLockboxModel == null)
			{
				logger.Error("Cannot manage {0} with {1}", building, typeof(ManageLockboxBuildingAction));
				Complete();
				return;
			}

			flow = new LockboxInteractionFlow(lockbox, LockboxManager.WorldLockboxModel);
			flow.Completed += OnLockboxFlowCompleted;
			flow.Begin();
		}

		public override void OnExit()
		{
			if (flow != null)
			{
				flow.Completed -= OnLockboxFlowCompleted;
				flow = null;
			}

			base.OnExit();
		}

		private void OnLockboxFlowCompleted(object sender, EventArgs e)
		{
			((LockboxInteractionFlow)sender).Completed -= OnLockboxFlowCompleted;
			flow = null;
			Complete();
		}
	}
}
