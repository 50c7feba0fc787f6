/*
 * Runs the repair timer screen for a building. Entering hides the HUD and shows a timer widget:
 * its rush button can spend premium currency, and closing it calls Complete. The action also
 * listens for the repair timer ending. It completes by rushing, by closing, or when the timer
 * finishes. OnExit undoes what OnEnter set up, restoring the HUD, dropping the listener, and
 * hiding the widget and any gem confirmation tooltip.
 */
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Events;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using System;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	public class ManageRepairingBuildingAction : ManageBuildingAction
	{
		public ProductionBuilding Building
		{
			get
			{
				return this.building as ProductionBuilding;
			}
		}

		public ManageRepairingBuildingAction() : base()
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
			this.Owner.Container.HideHud(false, true, true);
			WorldUI.Instance.ShowInstantCompleteTimerWidget((int)this.building.Model.BuildingDef.BuildTimeRequirement, this.building.Timer, LocalizationUtils.Get("building-repairing"), "hard-currency-icon", "building-repairing", new Action(this.OnCompleteRepairingImmediately), new Action(this.Complete));
			this.building.BuildingRepairTimeCompleteEvent += new Action<BaseBuilding>(this.OnBuildingRepairedNaturally);
			AudioManager.PlayRandomAudio("group_building_construction", 0f, false);
		}

		public override void OnExit()
		{
			base.OnExit();
			this.Owner.Container.ShowHud(true, false);
			this.building.BuildingRepairTimeCompleteEvent -= new Action<BaseBuilding>(this.OnBuildingRepairedNaturally);
			WorldUI.Instance.HideInstantCompleteTimerWidget();
			if (TooltipManager.ActiveTooltip is HardCurrencySpendConfirmationTooltip)
			{
				TooltipManager.HideTooltip();
			}
		}

		private void OnCompleteRepairingImmediately()
		{
			// Nothing happens unless the player can afford the cost. A confirmation tooltip is
			// shown only when the player's setting asks for it and the cost is above zero.
			int rushCost = EconomyManager.GetRushCost("building-repairing", this.building.Timer);
			if (UIUtil.PremiumCurrencyAvailable(rushCost))
			{
				if (PlayerModel.Instance.ConfirmGemSpend && rushCost > 0)
				{
					TooltipManager.ShowGemSpendConfirmTooltip(WorldUI.Instance.InstantCompleteTimerWidget.transform.transform, TooltipManager.TooltipShowSide.BOTTOM, new Action(this.ConfirmRushRepair));
				}
				else
				{
					this.ConfirmRushRepair();
				}
			}
		}

		private void ConfirmRushRepair()
		{
			// The cost is recomputed rather than passed in, since the timer can move on while the
			// confirmation tooltip is open; this way the charge matches the time remaining at
			// confirmation.
			int rushCost = EconomyManager.GetRushCost("building-repairing", this.building.Timer);
			AudioManager.PlayAudio("sfx_rush_button", 0f, false, false);
			AnalyticsManager.TrackEvent(new ItemHurryTracking(this.building.Model.BuildingDef.Id, 1, CurrencyType.AnalyticsConsts["premium"], rushCost, this.building.Model.BuildingDef.BuildingType, null));
			this.building.BuildingConstructedEvent -= new Action<BaseBuilding>(this.OnBuildingRepairedNaturally);
			PlayerModel.Instance.CurrencyConsume("premium", rushCost, null).Apply();
			this.building.StartBuildingRepair(false, 0L);
			this.Complete();
		}

		private void OnBuildingRepairedNaturally(BaseBuilding building)
		{
			// The event passes the building that finished, so repairs of other buildings are
			// ignored.
			if (building != this.building)
			{
				return;
			}

			this.Complete();
		}
	}
}
