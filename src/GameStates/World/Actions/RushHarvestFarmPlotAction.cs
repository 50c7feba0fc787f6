/*
 * Runs the rush-harvest flow for a selected growing farm plot. On entry it highlights the plot,
 * shows the rush menu and dispatches a selection event. Choosing rush checks premium currency,
 * optionally asks for confirmation, then spends the cost, tracks analytics and rushes the plot.
 * After each rush the action either completes or moves the selection to another growing plot so
 * the player can keep rushing. The search tries the same good in the current building first, then
 * in every farm building, then any growing plot at all. Cancelling, failing to afford the cost or
 * finding no next plot completes the action.
 */
using System;
using System.Collections.Generic;
using Kitty.GameStates.World.Buildings;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using Kitty.DataModel.Buildings;

namespace Kitty.GameStates.World.Actions
{
	public class RushHarvestFarmPlotAction : BaseFarmPlotAction
	{
		private FarmBuildingRushHarvestMenu rushHarvestMenu;
        /// <summary>
        /// When true, the action completes after one rush instead of moving on to another plot.
        /// </summary>
        private bool completeAfterFirstRush = false;

        /// <summary>
        /// Cleared after the first paid rush, so later rushes in the same action skip the
        /// confirmation tooltip.
        /// </summary>
        private bool showConfirmGemSpendTooltip = true;
        /// <summary>
        /// -1 means no override. Any other value replaces the computed cost in RushCost.
        /// </summary>
        private int overrideRushCost = -1;

		public RushHarvestFarmPlotAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			// Highlights the plot; OnExit and TargetNextRushablePlot remove the highlight.
			selectedFarmPlot.Clicked(true);

			CreateFarmBuildingMenu("Rushing");

            Core.GlobalEventDispatcher.DispatchEvent("FILLED_FARM_PLOT_SELECTED", selectedFarmPlot);

			WorldUI.Instance.ShowRushHarvestMenu(selectedFarmPlot, new Action(this.OnRushHarvest), new Action(this.OnCancelRushHarvest), overrideRushCost);
		}

        public void OverrideCost(int cost)
        {
            overrideRushCost = cost;
        }

        private int RushCost
        {
            get
            {
                //Currently the only way to use override rush cost is in a script, in which case we bypass this check.
                if (overrideRushCost != -1)
                {
                    return overrideRushCost;
                }

                //When harvesting, a player may only rush for the time remaining to complete the plot and no more.
                long remainingBuildTime = selectedFarmPlot.Model.BuildTime - selectedFarmPlot.Model.ElapsedTime;
                return EconomyManager.GetRushCost("production", remainingBuildTime);
            }
        }
		
		public override void OnExit()
		{			
			base.OnExit();
			if (selectedFarmPlot != null)
			{
				selectedFarmPlot.Clicked(false);
			}

            // Closes an open gem-spend confirmation so it does not outlive the action.
            if (TooltipManager.ActiveTooltip is Kitty.UI.Tooltips.HardCurrencySpendConfirmationTooltip)
            {
                TooltipManager.HideTooltip();
            }
			
			DestroyFarmBuildingMenu();
			WorldUI.Instance.HideRushHarvestMenu();
		}
		
		private void OnRushHarvest()
        {
            int rushCost = RushCost;
            if (UIUtil.PremiumCurrencyAvailable(rushCost))
            {
                // Confirmation is shown only when the player setting asks for it, the cost is
                // above zero and no paid rush has happened yet in this action. The tooltip calls
                // ConfirmRushHarvest on accept.
                if (PlayerModel.Instance.ConfirmGemSpend && rushCost > 0 && showConfirmGemSpendTooltip)
                {
                    TooltipManager.ShowGemSpendConfirmTooltip(WorldUI.Instance.RushHarvestMenu.GetRushConfirmAnchor(), TooltipManager.TooltipShowSide.TOP, new Action(ConfirmRushHarvest));                    
                }
                else
                {
                    ConfirmRushHarvest();
                }
            }
            else
            {
                // Not enough premium currency ends the action without spending.
                Complete();
            }
        }

        private void ConfirmRushHarvest()
        {
            //Need to make copies of these before we modify the plot via RushGood() below.
            string goodDefId = selectedFarmPlot.GoodId;
            // The cost must be read now, because RushCost depends on ElapsedTime, which the rush
            // changes.
            int rushCost = RushCost;

            GoodsDef good = ItemManager.GetItemDef<GoodsDef>(goodDefId);

            // Apply is called straight away, so the currency change takes effect before the plot
            // is rushed.
            PlayerModel.Instance.CurrencyConsume("premium", rushCost).Apply();
            AnalyticsManager.TrackEvent(new Analytics.ItemHurryTracking(good.Id, 1, CurrencyType.AnalyticsConsts["premium"], rushCost, selectedFarmPlot.Owner.FarmBuildingModel.BuildingDef.BuildingType, selectedFarmPlot.Owner.FarmBuildingModel.BuildingDef.Id));
            Tracking.ActionTracker.Track(Tracking.ActionTracker.ConstructPath(good.Id,"goodrushed"),1L);

            selectedFarmPlot.RushGood();

            selectedFarmPlot.Clicked(false);

            AudioManager.PlayAudio("sfx_rush_button");

            if (rushCost > 0)
            {
                showConfirmGemSpendTooltip = false;
            }

            // Otherwise the action stays open with the next rushable plot selected and its menu
            // shown.
            if (completeAfterFirstRush || !TryTargetNextRushablePlot(selectedFarmPlot))
            {
                Complete();
            }
        }
		
		private void OnCancelRushHarvest()
		{
			Complete();
		}


        // Tries to update the currently selected plot and menu to the next rushable plot. Returns false if no other suitable plots are found.
        // Finds next plot in a clockwise manner, looks for similar crops in this building, then looks for similiar crops in other farm buildings, and
        // finally just finds the first available farm plot, breaking once available plot of any type is found.
        private bool TryTargetNextRushablePlot(FarmPlot currentPlot)
        {
            // Each stage returns at its first match, so a later stage runs only when the earlier
            // ones found nothing.
            FarmPlot targetedFarmPlot = null;
            Dictionary<string, FarmPlot> farmPlotOfThisTypeInThisBuilding;

            // Check Current Building
            farmPlotOfThisTypeInThisBuilding = GetFarmPlotsGrowingGoodType(selectedFarmPlot.Owner, currentPlot.GoodId);
            targetedFarmPlot = GetNextClockwiseFarmPlot(currentPlot, farmPlotOfThisTypeInThisBuilding);

            if (targetedFarmPlot != null)
            {
                TargetNextRushablePlot(selectedFarmPlot, targetedFarmPlot);
                return true;
            }

            // Check Other Buildings
            List<Kitty.GameStates.World.Buildings.BaseBuilding> buildings = BuildingManager.GetBuildingsOfType(typeof(Kitty.GameStates.World.Buildings.FarmBuilding));

            foreach (BaseBuilding building in buildings)
            {
                // The buildings list also contains the current plot's own building, and the match
                // uses the selected plot's good.
                farmPlotOfThisTypeInThisBuilding = GetFarmPlotsGrowingGoodType(building as FarmBuilding, selectedFarmPlot.GoodId);
                targetedFarmPlot = GetNextClockwiseFarmPlot(currentPlot, farmPlotOfThisTypeInThisBuilding);

                if (targetedFarmPlot != null)
                {
                    TargetNextRushablePlot(selectedFarmPlot, targetedFarmPlot);
                    return true;
                }
            }

            // Just grab the first plot at this point
            List<FarmPlot> growingOtherPlots = new List<FarmPlot>();

            foreach (BaseBuilding building in buildings)
            {
                growingOtherPlots.AddRange(GetFarmPlotsGrowingAnyGoodType(building as FarmBuilding));
            }

            // Fallback: the first growing plot of any good, in the order the buildings and their
            // plots are listed.
            if(growingOtherPlots.Count > 0)
            {
                targetedFarmPlot = growingOtherPlots[0];

                if (targetedFarmPlot != null)
                {
                    TargetNextRushablePlot(selectedFarmPlot, targetedFarmPlot);
                    return true;
                }
            }

            return false;
        }

        private void TargetNextRushablePlot(FarmPlot oldFarmPlot, FarmPlot newFarmPlot)
        {
            // The old plot's highlight is removed before the new one is marked.
            if (selectedFarmPlot != null)
            {
                selectedFarmPlot.Clicked(false);
            }

            selectedFarmPlot = newFarmPlot;
            selectedFarmPlot.Clicked(true);

            // The camera moves only when the selection actually changes plot.
            if (newFarmPlot != oldFarmPlot)
            {
                WorldCamera.ActiveInstance.FocusOnTarget(selectedFarmPlot.Owner.transform.position, -1 , 0.5f);
            }

            // The menu is rebuilt without a cost override for the new plot.
            WorldUI.Instance.ShowRushHarvestMenu(newFarmPlot, new Action(this.OnRushHarvest), new Action(this.OnCancelRushHarvest), -1);
        }

        private Dictionary<string, FarmPlot> GetFarmPlotsGrowingGoodType(FarmBuilding farmBuilding, string goodId)
        {
            FarmPlot[] plots = farmBuilding.FarmPlots;
            Dictionary<string, FarmPlot> similarPlots = new Dictionary<string, FarmPlot>();

            foreach (FarmPlot plot in plots)
            {
                // Only Growing plots qualify, so ready, empty and invalid plots are skipped.
                // Results are keyed by PlotId for the clockwise lookup.
                if (plot.Model.PlotState == FarmPlotModel.PlotStates.Growing && plot.GoodId == goodId)
                {
                    similarPlots.Add(plot.PlotId, plot);
                }
            }

            return similarPlots;
        }

        private List<FarmPlot> GetFarmPlotsGrowingAnyGoodType(FarmBuilding farmBuilding)
        {
            FarmPlot[] plots = farmBuilding.FarmPlots;
            List<FarmPlot> similarPlots = new List<FarmPlot>();

            foreach (FarmPlot plot in plots)
            {
                if (plot.Model.PlotState == FarmPlotModel.PlotStates.Growing)
                {
                    similarPlots.Add(plot);
                }
            }

            return similarPlots;
        }

        private FarmPlot GetNextClockwiseFarmPlot(FarmPlot currentPlot, Dictionary<string, FarmPlot> farmPlots)
        {
            note.Error.UnlessTrue(farmPlots != null);

            if (farmPlots.Count == 0)
                return null;

            // PlotId is parsed as an index, and the walk wraps modulo the owner's plot count. For
            // example, with 6 plots and current plot "4", it checks 5, 0, 1, 2, 3 and stops on
            // returning to 4, giving null if none matched.
            int currentPlotId = int.Parse(currentPlot.PlotId);
            int targetPlotIndex = (currentPlotId + 1) % currentPlot.Owner.FarmPlots.Length;

            while (targetPlotIndex != currentPlotId)
            {
                string targetPlotId = targetPlotIndex.ToString();

                if (farmPlots.ContainsKey(targetPlotId))
                {
                    return farmPlots[targetPlotId];
                }
                else
                    targetPlotIndex = targetPlotIndex = (targetPlotIndex + 1) % currentPlot.Owner.FarmPlots.Length;
            }

            return null;
        }

		/// <summary>
		/// Can be set from outside the action to stop after a single rush.
		/// </summary>
		public bool CompleteAfterFirstRush
		{
			get { return this.completeAfterFirstRush; }
			set { this.completeAfterFirstRush = value; }
		}
	}
}
