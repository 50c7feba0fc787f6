/*
 * Harvesting mode for a farm building. On entry it opens the farm menu in its "Harvesting" state
 * and highlights the plots that are ready to harvest. When the player starts dragging the harvest
 * tool out of the menu, the tool's drag events are hooked. Each move raycasts several screen
 * points around the tool and harvests any ready plot under them, granting goods, sometimes a bonus
 * second unit, XP and delayed doober animations. On release the tool goes back to the menu or the
 * action completes. Per-good analytics build up in harvestTracking and are sent once on exit.
 */
namespace Kitty.GameStates.World.Actions
{
    using Core;
    using DataModel;
    using DataModel.Buildings;
    using GameStates;
    using GameStates.World;
    using GameStates.World.Buildings;
    using GameStates.World.Doobers;
    using Kitty.Analytics;
    using Kitty.NGUI;
    using Kitty.Tracking;
    using Kitty.Utils;
    using Managers;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class HarvestFarmPlotAction : BaseFarmPlotAction
    {
        /// <summary>
        /// Passed to WidgetUtils.ScaledWorldCorners to pick the hit-test points around the harvest
        /// tool.
        /// </summary>
        private const float HARVEST_TOOL_WORLD_CORNERS_SCALE = 0.25f;
        /// <summary>
        /// Delay in seconds before the XP is added and the doobers start, used with
        /// LeanTween.delayedCall.
        /// </summary>
        public const float DOOBER_DELAY_TIME = 0.6f;

        /// <summary>
        /// One record per good id; its quantity is summed over every harvest in this action.
        /// </summary>
        private Dictionary<string, InventoryItemAddTracking> harvestTracking = new Dictionary<string, InventoryItemAddTracking>();

        private SGNUIDragDropItem harvestTool;
        private UIWidget harvestToolWidget;
        /// <summary>
        /// The tool's position when it was selected; it is restored on release while the action
        /// stays open.
        /// </summary>
        private Vector3 harvestToolOrigPos;
        /// <summary>
        /// When true, a release keeps the action open until every plot of the building is empty.
        /// </summary>
        private bool lockUntilAllPlotsCleared;
        /// <summary>
        /// Set by the first successful harvest; until then a release returns the tool instead of
        /// completing.
        /// </summary>
        private bool goodHarvested;

        public HarvestFarmPlotAction()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            GlobalEventDispatcher.DispatchEvent("FILLED_FARM_PLOT_SELECTED", selectedFarmPlot);
            CreateFarmBuildingMenu("Harvesting");
            // Subscribed only after CreateFarmBuildingMenu, since that call assigns
            // farmBuildingMenu.
            farmBuildingMenu.HarvestToolDraggedEvent += new Action<SGNUIDragDropItem>(OnHarvestToolSelected);

            foreach (FarmPlot farmPlot in selectedFarmPlot.Owner.FarmPlots)
            {
                // Only ReadyToHarvest plots are highlighted; all other plots get Clicked(false).
                farmPlot.Clicked(farmPlot.Model.PlotState == FarmPlotModel.PlotStates.ReadyToHarvest);
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            // One analytics event per good id, carrying the summed quantity.
            foreach(InventoryItemAddTracking track in harvestTracking.Values)
                AnalyticsManager.TrackEvent(track);
            harvestTracking.Clear();

            DestroyFarmBuildingMenu();
            Owner.Container.ShowHud(true);

            // Unhooks the tool so its events stop reaching this action; Dispose repeats this, and
            // removing a handler that is not attached has no effect in C#.
            if (harvestTool != null)
            {
                harvestTool.DragDropReleasedEvent -= OnHarvestToolDragDropReleased;
                harvestTool.DragDropMovedEvent -= OnHarvestToolDragged;
            }
        }

        public override void Dispose()
        {
            if (harvestTool != null)
            {
                harvestTool.DragDropReleasedEvent -= OnHarvestToolDragDropReleased;
                harvestTool.DragDropMovedEvent -= OnHarvestToolDragged;
            }

            base.Dispose();
        }

        public bool LockUntilAllPlotsCleared
        {
            get
            {
                return lockUntilAllPlotsCleared;
            }
            set
            {
                lockUntilAllPlotsCleared = value;
            }
        }

        private void OnHarvestToolSelected(SGNUIDragDropItem harvestTool)
        {
            this.harvestTool = harvestTool;
            // Removing before adding keeps each handler attached once, even if the same tool is
            // selected again.
            this.harvestTool.DragDropReleasedEvent -= OnHarvestToolDragDropReleased;
            this.harvestTool.DragDropReleasedEvent += OnHarvestToolDragDropReleased;
            this.harvestTool.DragDropMovedEvent -= OnHarvestToolDragged;
            this.harvestTool.DragDropMovedEvent += OnHarvestToolDragged;
            harvestToolWidget = harvestTool.GetComponent<UIWidget>();
            // The menu's farm container is hidden during the drag and shown again on release if
            // the action continues.
            farmBuildingMenu.SetFarmContainerActive(false);
            harvestToolOrigPos = harvestTool.transform.position;
            GlobalEventDispatcher.DispatchEvent("FARMING_TOOL_SELECTED", harvestTool);
        }

        private void OnHarvestToolDragDropReleased(GameObject target)
        {
            GlobalEventDispatcher.DispatchEvent("FARMING_TOOL_RELEASED", harvestTool);

            // This event fires on every release while all plots are empty, not only the first
            // time.
            if (selectedFarmPlot.Owner.AllPlotsEmpty)
            {
                GlobalEventDispatcher.DispatchEvent("FARMING_ALL_PLOTS_CLEARED", selectedFarmPlot.Owner);
            }

            // Since && binds tighter than ||, this reads as (menu exists and nothing harvested
            // yet) or (locked and plots remain). Example: locked, one plot harvested, two still
            // full, so the tool returns. After the last plot the lock test fails and goodHarvested
            // is true, so Complete runs.
            if ((farmBuildingMenu != null && !goodHarvested) || lockUntilAllPlotsCleared && !selectedFarmPlot.Owner.AllPlotsEmpty)
            {
                farmBuildingMenu.SetFarmContainerActive(true);
                harvestTool.transform.position = harvestToolOrigPos;
            }
            else
            {
                Complete();
            }
        }

        private void OnHarvestToolDragged(Vector2 position)
        {
            FarmPlot targetFarmPlot = null;

            // The hit test uses the input manager's last position, not the position argument.
            Vector2 inputPos = InputManager.Instance.LastPosition;

            List<Vector2> points = new List<Vector2>();

            // The tool's scaled corners are turned into screen points through the UI camera, and
            // the input point is added; each point is tested on its own.
            Vector3[] points3f = WidgetUtils.ScaledWorldCorners(harvestToolWidget, HARVEST_TOOL_WORLD_CORNERS_SCALE);
            foreach (Vector3 vec3 in points3f)
            {
                points.Add(KittyUICamera.ActiveInstance.WorldToScreenPoint(vec3));
            }

            points.Add(inputPos);
            foreach (Vector2 point in points)
            {
                // Unlike planting, this does not stop at the first hit, so one move can harvest
                // more than one plot.
                targetFarmPlot = ManageFarmBuildingAction.GetRaycastedFarmPlot(point);
                if (targetFarmPlot != null)
                {
                    HarvestToolDraggedOverPlot(targetFarmPlot);
                }
            }

        }

        private void HarvestToolDraggedOverPlot(FarmPlot targetFarmPlot)
        {
            // Only plots in the ReadyToHarvest state are harvested.
            if (targetFarmPlot.Model.PlotState != FarmPlotModel.PlotStates.ReadyToHarvest)
            {
                return;
            }

            AttemptToHarvestPlot(targetFarmPlot);
        }

        /// <summary>
        /// rng defaults to null and is passed straight to the bonus roll.
        /// </summary>
        private void AttemptToHarvestPlot(FarmPlot targetFarmPlot, System.Random rng = null)
        {
            BuildingDef buildingDef = targetFarmPlot.Owner.Model.BuildingDef;
            // If goods storage is at or above capacity, the tool is hidden, a storage-full widget
            // appears at the plot, and the action completes before anything is granted.
            if (InventoryManager.GetStorageInventoryCount("goods") >= PlayerModel.Instance.GoodsStorageCapacity)
            {
                harvestTool.gameObject.SetActive(false);
                StorageBuildingUpgradeManager.ShowStorageFullWidget(targetFarmPlot.transform.position, "goods");
                Complete();
                return;
            }

            GoodsDef goodDef = ItemManager.GetItemDef<GoodsDef>(targetFarmPlot.GoodId);
            Vector3 farmPlotUISpace = DooberManager.WorldSpaceToUISpace(targetFarmPlot.transform.position);
            bool createBonusGood = BuildingBonusManager.RollBonusChance(selectedFarmPlot.Owner, "production", rng);
            // Quantity is 2 when the bonus roll succeeds, otherwise 1; the tracking counters use
            // this total.
            int quantity = createBonusGood ? 2 : 1;
            ActionTracker.Track(ActionTracker.ConstructPath(goodDef.Id, "goodsproducedcollected"), quantity);
            ActionTracker.Track("totalcropsharvested", quantity);
            if (createBonusGood)
                ActionTracker.Track(ActionTracker.ConstructPath(goodDef.Id, "goodsproducedcollectedbonus"));

            // The bonus unit is added separately, so each unit gets its own delta context and its
            // own goods doober.
            IDeltaContext itemContext = InventoryManager.AddInventoryItem(goodDef.Id, 1);
            IDeltaContext bonusContext = createBonusGood ? InventoryManager.AddInventoryItem(goodDef.Id, 1) : null;

            // The first harvest of a good creates its record; later ones add to it. Example: two
            // harvests of the same good, one with a bonus, give an ItemQuantity of 3.
            if (harvestTracking.ContainsKey(goodDef.Id))
            {
                harvestTracking[goodDef.Id].ItemQuantity += quantity;
            }
            else
            {
                InventoryItemAddTracking tracking = new InventoryItemAddTracking(goodDef.Id, quantity, buildingDef.BuildingType, "Collect", buildingDef.Id);
                harvestTracking[goodDef.Id] = tracking;
            }

            GlobalEventDispatcher.DispatchEvent("FARMING_CROP_HARVESTED", new ItemManager.ItemVO(targetFarmPlot.GoodId, quantity));

            // The plot is changed and unhighlighted at once; the rewards only appear after the
            // delay.
            targetFarmPlot.HarvestGood();
            goodHarvested = true;
            targetFarmPlot.Clicked(false);

            float delayTime = DOOBER_DELAY_TIME;
            // The XP is the good's ProductionXPGranted passed through the
            // "production-increased-xp" building bonus, then truncated to long.
            long xpToGrant = (long)(BuildingBonusManager.GetBonusModifiedValue(selectedFarmPlot.Owner.Id, "production-increased-xp", (float)goodDef.ProductionXPGranted));
            // The callback uses only captured locals, not this action's fields.
            LeanTween.delayedCall(delayTime, () => {
                // start xp doober before start good doober (which handles the increase good visuals)
                // so we can calculate the proper amount of xp to show needed for level up
                XpDeltaContext xpContext = PlayerModel.Instance.AddXp(xpToGrant);
                DooberManager.Instance.AddXPDoober(new DooberParams()
                {
                    Context = xpContext,
                    Icon = "xp-icon",
                    StartPosUIWorldSpace = DooberManager.RandomizeUIStartPoint(farmPlotUISpace)
                });

                // The main goods doober is marked Primary when a bonus unit follows it, otherwise
                // None.
                DooberManager.Instance.AddGoodsDoober(new DooberParams()
                {
                    Context = itemContext,
                    Icon = goodDef.IconAssetId,
                    StartPosUIWorldSpace = farmPlotUISpace,
                    Receiver = LootManager.GetLootDooberReceiver(goodDef.Id),
                    BonusType = createBonusGood ? DooberBonusType.Primary : DooberBonusType.None
                });

                if (createBonusGood)
                {
                    // The bonus unit's doober uses its own delta context and is marked Secondary.
                    DooberManager.Instance.AddGoodsDoober(new DooberParams()
                    {
                        Context = bonusContext,
                        Icon = goodDef.IconAssetId,
                        StartPosUIWorldSpace = farmPlotUISpace,
                        Receiver = LootManager.GetLootDooberReceiver(goodDef.Id),
                        BonusType = DooberBonusType.Secondary
                    });
                }
            });
        }
    }
}
