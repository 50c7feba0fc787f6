/*
 * Finishes a building's repair as soon as the action is entered and completes straight away,
 * showing no UI. Building exposes the building as a ProductionBuilding, or null for other building
 * types.
 */
using Kitty.Analytics;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI.Tooltips;
using Kitty.Utils;

namespace Kitty.GameStates.World.Actions
{
	public class ManageRepairedBuildingAction : ManageBuildingAction
	{
		public ProductionBuilding Building
		{
			get
			{
				return this.building as ProductionBuilding;
			}
		}

		public ManageRepairedBuildingAction() : base()
		{
		}

		protected override bool ShouldJiggle
		{
			get
			{
				return false;
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();
			this.building.FinishBuildingRepair();
			this.Complete();
		}
	}
}
