/*
 * Planting mode for a farm building. On entry it opens the farm menu in its "Planting" state and
 * highlights the Available plots. Dragging a crop item out of the menu hooks its drag events. On
 * each move the first plot hit is checked for availability and for accepting that crop before a
 * planting attempt. An attempt stages its data in harvestablePlantingData so a popup callback can
 * finish it later. A zero cost plants at once, a soft-currency shortfall opens a missing-resources
 * popup, and other costs plant only if enough premium currency is available. On release the item
 * returns to the menu or the action completes.
 */
namespace Kitty.GameStates.World.Actions
{
    using Core;
    using DataModel;
    using DataModel.Buildings;
    using GameStates;
    using GameStates.World;
    using GameStates.World.Buildings;
    using Kitty.Analytics;
    using Kitty.Tracking;
    using Kitty.UI.Popup;
    using Kitty.Utils;
    using Managers;
    using System.Collections.Generic;
    using UnityEngine;
    using Logger = gs.log.Logger;

    public class PlantHarvestableFarmPlotAction : BaseFarmPlotAction
    {
        /// <summary>
        /// Passed to WidgetUtils.ScaledWorldCorners to pick the hit-test points around the dragged
        /// crop item.
        /// </summary>
        private const float HARVEST_TOOL_WORLD_CORNERS_SCALE = 0.25f;

        private FarmBuildingMenuGoodItem harvestableToPlant;
        private UIWidget harvestableItemWidget;
        /// <summary>
        /// When true, plots are planted with false as PlantGood's second argument, a release stays
        /// open until all plots are full, and Complete calls TryStartPlantGoodTimer on every plot.
        /// </summary>
        private bool lockUntilAllPlotsFilled;

        /// <summary>
        /// A purchase analytics event that is held back until the player confirms the popup.
        /// </summary>
        private AnalyticsTracking queuedTracking;
        private bool harvestablePlanted;
        /// <summary>
        /// Reused on each attempt: it is cleared, refilled, and read back by
        /// ConfirmPlantHarvestable, possibly later from a popup callback.
        /// </summary>
        private PropertyContainer harvestablePlantingData = new PropertyContainer();

        private readonly Logger logger = gs.LoggerFactory.GetLogger<GameStateController>();

        public PlantHarvestableFarmPlotAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            GlobalEventDispatcher.DispatchEvent("EMPTY_FARM_PLOT_SELECTED", selectedFarmPlot);
            CreateFarmBuildingMenu("Planting");
            // Subscribed only after CreateFarmBuildingMenu has assigned farmBuildingMenu.
            farmBuildingMenu.HarvestableItemDraggedEvent += new System.Action<FarmBuildingMenuGoodItem>(OnHarvestableItemSelected);

            foreach (FarmPlot farmPlot in selectedFarmPlot.Owner.FarmPlots)
            {
                // Only Available plots are highlighted.
                farmPlot.Clicked(farmPlot.Model.PlotState == FarmPlotModel.PlotStates.Available);
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            DestroyFarmBuildingMenu();
            Owner.Container.ShowHud(true);
            // The reference is cleared after unhooking, so the same block in Dispose is skipped
            // once OnExit has run.
            if (harvestableToPlant != null)
            {
                harvestableToPlant.DragDropItem.DragDropReleasedEvent -= OnHarvestableItemDragDropReleased;
                harvestableToPlant.DragDropItem.DragDropMovedEvent -= OnHarvestableDragged;
                harvestableToPlant = null;
            }
        }

        public override void Dispose()
        {
            if (harvestableToPlant != null)
            {
                harvestableToPlant.DragDropItem.DragDropReleasedEvent -= OnHarvestableItemDragDropReleased;
                harvestableToPlant.DragDropItem.DragDropMovedEvent -= OnHarvestableDragged;
                harvestableToPlant = null;
            }

            base.Dispose();
        }

        public bool LockUntilAllPlotsFilled
        {
            get
            {
                return lockUntilAllPlotsFilled;
            }
            set
            {
                lockUntilAllPlotsFilled = value;
            }
        }

        private void OnHarvestableItemSelected(FarmBuildingMenuGoodItem harvestableToPlant)
        {
            if (harvestableToPlant == null)
            {
                // This only logs; execution continues.
                logger.Error("harvestableToPlant is null.");
            }

            this.harvestableToPlant = harvestableToPlant;
            // Removing before adding keeps each handler attached once, even if the same item is
            // selected again.
            this.harvestableToPlant.DragDropItem.DragDropReleasedEvent -= OnHarvestableItemDragDropReleased;
            this.harvestableToPlant.DragDropItem.DragDropReleasedEvent += OnHarvestableItemDragDropReleased;
            this.harvestableToPlant.DragDropItem.DragDropMovedEvent -= OnHarvestableDragged;
            this.harvestableToPlant.DragDropItem.DragDropMovedEvent += OnHarvestableDragged;
            harvestableItemWidget = harvestableToPlant.DragDropItem.GetComponent<UIWidget>();
            // The container is hidden only when a menu exists.
            if (farmBuildingMenu != null && farmBuildingMenu.gameObject != null)
            {
                farmBuildingMenu.SetFarmContainerActive(false);
            }
            // The HUD stays hidden during the drag; OnExit shows it again.
            Owner.Container.HideHud();
            GlobalEventDispatcher.DispatchEvent("FARMING_CROP_SELECTED", null);
        }

        private void OnHarvestableItemDragDropReleased(GameObject target)
        {
            GlobalEventDispatcher.DispatchEvent("FARMING_CROP_RELEASED", null);

            // This event fires on every release while all plots are full.
            if (selectedFarmPlot.Owner.AllPlotsFull)
            {
                GlobalEventDispatcher.DispatchEvent("FARMING_ALL_PLOTS_FILLED", selectedFarmPlot.Owner);
            }

            // Same grouping as in harvesting: (menu exists and nothing planted yet) or (locked and
            // some plot still empty). Unlike the harvest tool, the item's position is not reset
            // here.
            if ((farmBuildingMenu != null && !harvestablePlanted) || lockUntilAllPlotsFilled && !selectedFarmPlot.Owner.AllPlotsFull)
            {
                farmBuildingMenu.SetFarmContainerActive(true);
            }
            else
            {
                Complete();
            }
        }

        private void OnHarvestableDragged(Vector2 position)
        {
            FarmPlot targetFarmPlot = null;

            Vector2 inputPos = InputManager.Instance.LastPosition;

            List<Vector2> points = new List<Vector2>();

            Vector3[] points3f = WidgetUtils.ScaledWorldCorners(harvestableItemWidget, HARVEST_TOOL_WORLD_CORNERS_SCALE);
            foreach (Vector3 vec3 in points3f)
            {
                points.Add(KittyUICamera.ActiveInstance.WorldToScreenPoint(vec3));
            }

            points.Add(inputPos);
            foreach (Vector2 point in points)
            {
                // Stops after the first point that hits any plot, even a rejected one, so each
                // move makes at most one planting attempt.
                if (targetFarmPlot != null)
                {
                    break;
                }
                // The hit plot may belong to any farm, so the checks below use the hit plot's own
                // building.
                targetFarmPlot = ManageFarmBuildingAction.GetRaycastedFarmPlot(point);
                if (targetFarmPlot != null)
                {
                    HarvestableDraggedOverPlot(targetFarmPlot, harvestableToPlant.GoodId);
                }
            }

        }

        private void HarvestableDraggedOverPlot(FarmPlot targetFarmPlot, string harvestableGoodId)
        {
            if (targetFarmPlot.Model.PlotState != FarmPlotModel.PlotStates.Available)
            {
                return;
            }

            // The crop must be in the target farm's HarvestableGoodsIds.
            FarmBuildingModel farmModel = targetFarmPlot.Owner.Model as FarmBuildingModel;
            if (!farmModel.HarvestableGoodsIds.Contains(harvestableGoodId))
            {
                return;
            }

            AttemptToPlantHarvestable(targetFarmPlot, harvestableGoodId);
        }

        private void AttemptToPlantHarvestable(FarmPlot targetFarmPlot, string harvestableGoodId)
        {
            GoodsDef goodDef = ItemManager.GetItemDef<GoodsDef>(harvestableGoodId);
            // An unknown good id ends the attempt without any effect.
            if (goodDef == null)
            {
                return;
            }

            // Cleared so that values from an earlier attempt cannot leak into this one.
            harvestablePlantingData.Clear();

            string costCurrencyType;
            long costCurrencyAmount;
            goodDef.GetBuildCostData(out costCurrencyType, out costCurrencyAmount);

            harvestablePlantingData.Add("targetFarmPlot", targetFarmPlot);
            harvestablePlantingData.Add("harvestableGoodId", harvestableGoodId);
            harvestablePlantingData.Add("costCurrencyType", costCurrencyType);
            harvestablePlantingData.Add("costCurrencyAmount", costCurrencyAmount);

            // Free crops are planted at once, whatever the currency type.
            if (costCurrencyAmount == 0)
            {
                ConfirmPlantHarvestable();
                return;
            }

            if (costCurrencyType == "soft")
            {
                // Example: a balance of 30 against a cost of 100 gives -70. The shortfall of 70
                // goes into the message and the tracking, and the premium price comes from
                // EconomyManager with 100 and the good's PremiumCurrencyCost.
                long deltaSoftBalance = PlayerModel.Instance.CurrencyBalance("soft") - costCurrencyAmount;
                if (deltaSoftBalance < 0)
                {
                    int costPremium = EconomyManager.GetPremiumCurrencyCostForSoftCurrencyDelta(costCurrencyAmount, goodDef.PremiumCurrencyCost);
                    deltaSoftBalance = System.Math.Abs(deltaSoftBalance);
                    // The item's drag is turned off while the popup is open.
                    harvestableToPlant.DragDropItem.enabled = false;

                    string softCurrency = LocalizationUtils.Get("soft-currency");
                    string message = LocalizationUtils.Get("farm-insufficient-currency",
                        new Dictionary<string, string>()
                        {
                            { "{SOFT_CURRENCY_AMOUNT}", deltaSoftBalance.ToString() },
                            { "{SOFT_CURRENCY}", softCurrency }
                        });

                    // Switched to premium, so a confirm from the popup charges premium currency.
                    harvestablePlantingData["costCurrencyType"] = "premium";
                    // Queued here and sent only if the popup's confirm leads to a planting.
                    queuedTracking = new BuyMissingCoinsTracking(goodDef.Id, 1, CurrencyType.AnalyticsConsts["premium"], (int)deltaSoftBalance, selectedFarmPlot.Owner.Model.BuildingDef.BuildingType);

                    // Confirming calls PlantIfHaveAvailablePremiumCurrency; cancelling calls
                    // OnCancelPlanting.
                    UIUtil.ShowMissingResourcesPopup(costPremium, new List<ResourceItem>() { new ResourceItem("soft", costCurrencyAmount, true, false, ResourceValidationHelper.RESOURCE_BALANCE_FORMAT_WITH_MAX, ResourceValidationHelper.RESOURCE_BALANCE_POPUP_FORMAT, ResourceValidationHelper.RESOURCE_AMT_POPUP_FORMAT) }, message, PlantIfHaveAvailablePremiumCurrency, OnCancelPlanting);
                }
                else
                {
                    ConfirmPlantHarvestable();
                }
            }
            else if (UIUtil.PremiumCurrencyAvailable(costCurrencyAmount))
            {
                ConfirmPlantHarvestable();
            }
        }

        private void PlantIfHaveAvailablePremiumCurrency(BasePopup popup)
        {
            // Availability is checked again when the player confirms; the queued event is sent
            // once and then cleared.
            if (UIUtil.PremiumCurrencyAvailable((long)harvestablePlantingData["costCurrencyAmount"]))
            {
                if (queuedTracking != null)
                {
                    AnalyticsManager.TrackEvent(queuedTracking);
                    queuedTracking = null;
                }
                ConfirmPlantHarvestable();
            }
        }

        public override void Complete()
        {
            // Runs the base completion first; the timer pass below applies only when the action
            // was locked.
            base.Complete();

            if (lockUntilAllPlotsFilled && selectedFarmPlot != null)
            {
                FarmBuilding farmBuilding = selectedFarmPlot.Owner;
                //This covers for the first plot that was set as using clicked(false) instead of hold/release.
                for (int ix = 0; ix < farmBuilding.FarmPlots.Length; ++ix)
                {
                    farmBuilding.FarmPlots[ix].TryStartPlantGoodTimer();
                }
            }
        }

        private void ConfirmPlantHarvestable()
        {
            FarmPlot targetFarmPlot = harvestablePlantingData["targetFarmPlot"] as FarmPlot;
            string harvestableGoodId = (string)harvestablePlantingData["harvestableGoodId"];

            // The second argument is false while lockUntilAllPlotsFilled is set; in that case
            // Complete later tries to start every plot's timer.
            targetFarmPlot.PlantGood(harvestableGoodId, !lockUntilAllPlotsFilled);

            ActionTracker.Track(ActionTracker.ConstructPath(harvestableGoodId, "goodplanted"), 1, true);
            ActionTracker.Track("goodplanted", 1, true);

            string costCurrencyType = (string)harvestablePlantingData["costCurrencyType"];
            long costCurrencyAmount = (long)harvestablePlantingData["costCurrencyAmount"];

            // A zero cost skips spending; the staged long amount is narrowed to int for the
            // charge.
            if (costCurrencyAmount > 0)
            {
                FarmPlotCoinSpendTracking track = new FarmPlotCoinSpendTracking(harvestableGoodId, (int)costCurrencyAmount);

                // The currency type is the staged one, which may have been switched to premium,
                // and the spend tracking is attached to the charge.
                PlayerModel.Instance.CurrencyConsume(costCurrencyType, (int)costCurrencyAmount, track).Apply();
            }
            GlobalEventDispatcher.DispatchEvent("FARMING_CROP_PLANTED", new ItemManager.ItemVO(targetFarmPlot.GoodId, 1));
            targetFarmPlot.Clicked(false);
            // Lets the next release complete the action unless the lock keeps it open.
            harvestablePlanted = true;
        }

        /// <summary>
        /// Cancelling the popup ends the whole planting action.
        /// </summary>
        private void OnCancelPlanting(BasePopup popup)
        {
            Complete();
        }
    }
}
