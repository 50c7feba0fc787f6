/*
 * Drives the player's interaction with a selected harvestable tree. On enter it hides the HUD and
 * shows one of two views, depending on whether the tree is ready to harvest: a countdown widget
 * with a paid rush option, or the harvesting menu. It subscribes to the tree's growth-complete and
 * all-goods-collected events to swap between those two views. On exit it unsubscribes and tears
 * both views down. Rushing charges premium currency, optionally after a confirmation tooltip, and
 * then completes growth on the building.
 */
namespace Kitty.GameStates.World.Actions {
    public class ManageHarvestableTreeAction : Kitty.GameStates.World.Actions.ManageBuildingAction {
        /// <summary>
        /// Yields null when the managed building is some other type.
        /// </summary>
        private Kitty.GameStates.World.Buildings.HarvestableTreeBuilding Building { get { return building as Kitty.GameStates.World.Buildings.HarvestableTreeBuilding; } }
        
        public ManageHarvestableTreeAction () {}
        
        public override void OnEnter () {
            base.OnEnter();
            Owner.Container.HideHud(false, true, true);
            handlesBuildingSelection = true;
            // Any state other than ready_to_harvest means growth is unfinished, so the countdown
            // widget is shown; otherwise the goods are ready and the harvesting menu opens.
            if (Building.Model.GrowingState != Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.ready_to_harvest) {
                CreateInstantTimerWidget();
            } else {
                ShowHarvestingMenu();
            }
            // OnExit removes these exact handlers, so the subscriptions here and the removals
            // there must stay paired.
            Building.GrowthCompleteEvent += OnHarvestableGrowthCompletedNaturally;
            Building.AllGoodsCollectedEvent += OnAllGoodsCollected;
        }
        
        public override void OnExit () {
            base.OnExit();
            Owner.Container.ShowHud(true, false);
            Building.GrowthCompleteEvent -= OnHarvestableGrowthCompletedNaturally;
            Building.AllGoodsCollectedEvent -= OnAllGoodsCollected;
            // Both teardown calls run whichever view is currently visible.
            DestroyInstantTimerWidget();
            HideHarvestingMenu();
        }
        
        private void CreateInstantTimerWidget () {
            // Hides any current widget before showing a new one, as happens when growth restarts
            // after all goods are collected.
            DestroyInstantTimerWidget();
            WorldUI.Instance.ShowInstantCompleteTimerWidget(
                GetModifiedBuildTime(Building.HarvestableGoodDef.BaseTimeToBuild),
                Building.GrowthTimer,
                Kitty.Utils.LocalizationUtils.Get(Building.HarvestableGoodDef.DisplayNameId, (System.Collections.Generic.Dictionary<string, string>)null),
                "hard-currency-icon",
                "production",
                OnRushHarvestablesImmediately,
                null);
        }
        
        private void DestroyInstantTimerWidget () {
            WorldUI.Instance.HideInstantCompleteTimerWidget();
        }
        
        private void ShowHarvestingMenu () {
            WorldUI.Instance.ShowHarvestableTreeBuildingMenu(Building, placeableTransform);
        }
        
        private void HideHarvestingMenu () {
            WorldUI.Instance.HideHarvestableTreeBuildingMenu();
        }
        
        /// <summary>
        /// Raised by the tree when its timer finishes on its own. Swaps the countdown for the menu
        /// and closes a pending premium-spend confirmation, since there is nothing left to rush.
        /// </summary>
        private void OnHarvestableGrowthCompletedNaturally () {
            DestroyInstantTimerWidget();
            ShowHarvestingMenu();
            if (Kitty.Managers.TooltipManager.ActiveTooltip is Kitty.UI.Tooltips.HardCurrencySpendConfirmationTooltip) {
                Kitty.Managers.TooltipManager.HideTooltip();
            }
        }
        
        private void OnRushHarvestablesImmediately () {
            // GetRushCost receives the live growth timer, so the cost reflects the timer's state
            // at click time.
            int rushCost = Kitty.Managers.EconomyManager.GetRushCost("production", Building.GrowthTimer);
            if (Kitty.Utils.UIUtil.PremiumCurrencyAvailable(rushCost)) {
                // Confirmation is skipped when the ConfirmGemSpend preference is off or the rush
                // is free; otherwise ConfirmRushHarvestables runs only once the tooltip is
                // confirmed. Without enough premium currency nothing happens.
                if (Kitty.DataModel.PlayerModel.Instance.ConfirmGemSpend && rushCost > 0) {
                    Kitty.Managers.TooltipManager.ShowGemSpendConfirmTooltip(WorldUI.Instance.InstantCompleteTimerWidget.transform, Kitty.Managers.TooltipManager.TooltipShowSide.BOTTOM, ConfirmRushHarvestables);
                } else {
                    ConfirmRushHarvestables();
                }
            }
        }
        
        private void ConfirmRushHarvestables () {
            // Cost is computed again here rather than carried over, so the charged amount matches
            // the timer at confirmation time.
            int rushCost = Kitty.Managers.EconomyManager.GetRushCost("production", Building.GrowthTimer);
            // Goods per collectible times the number of collectibles, e.g. 3 granted with 5
            // collectibles reports 15.
            int quantity = Building.HarvestableGoodDef.ProducedItemsGranted * Building.Collectibles.Length;
            Kitty.Managers.AudioManager.PlayAudio("sfx_rush_button", 0f, false, false);
            Kitty.Managers.AnalyticsManager.TrackEvent(new Kitty.Analytics.ItemHurryTracking(
                Building.HarvestableGoodDef.Id,
                quantity,
                Kitty.DataModel.CurrencyType.AnalyticsConsts["premium"],
                rushCost,
                Building.Model.BuildingDef.BuildingType,
                Building.Model.BuildingDef.Id));
            // Currency is charged before RushGrowth, which clears the timer that both the cost
            // above and the widget depend on.
            Kitty.DataModel.PlayerModel.Instance.CurrencyConsume("premium", rushCost, null).Apply();
            Building.RushGrowth();
            DestroyInstantTimerWidget();
            ShowHarvestingMenu();
        }
        
        /// <summary>
        /// Uses the same bonus key as HarvestableTreeBuilding.GetModifiedBuildTime, so for
        /// non-negative results the widget's total duration matches the timer interval.
        /// </summary>
        private int GetModifiedBuildTime (int baseBuildTime) {
            return Kitty.Managers.KittenBonusManager.GetCeiledBonusModifiedItemValue(baseBuildTime, "kitten-bonus-prod-farm-tree");
        }
        
        /// <summary>
        /// Raised after the last collectible is picked; TryCollectGood has already restarted growth
        /// by then, so the countdown is shown again.
        /// </summary>
        private void OnAllGoodsCollected () {
            HideHarvestingMenu();
            CreateInstantTimerWidget();
        }
    }
}
