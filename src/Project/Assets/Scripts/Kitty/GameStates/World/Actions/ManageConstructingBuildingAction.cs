/*
 * Runs while a production building is under construction and ends when construction finishes,
 * either by its timer or by a paid rush. On entry it hides parts of the HUD, shows a timer widget
 * with an instant-complete button priced in premium currency, subscribes to the building's
 * construction-time-complete event and plays construction audio. A rush prices the remaining time,
 * asks for confirmation when needed, spends the currency, constructs the building and calls
 * Complete. On exit it restores the HUD, drops the subscription, hides the widget and closes any
 * open spend confirmation.
 */
using Core;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
    public class ManageConstructingBuildingAction : ManageBuildingAction
    {
        #region Properties
        /// <summary>
        /// The "as" cast returns null when the managed building is not a ProductionBuilding.
        /// </summary>
        public ProductionBuilding Building
        {
            get { return building as ProductionBuilding; }
        }

        protected override bool ShouldJiggle
        {
            get { return false; }
        }
        #endregion

        #region Public methods
        public override void OnEnter()
        {
            base.OnEnter();

            Owner.Container.HideHud(false, true, true);
            // The widget gets the full build time plus the live timer, so it can show progress.
            // Its button calls OnCompleteConstructionImmediately, and its final callback is
            // Complete.
            WorldUI.Instance.ShowInstantCompleteTimerWidget((int)building.Model.BuildingDef.BuildTimeRequirement
                                            , building.Timer
                                            , LocalizationUtils.Get("building-constructing")
                                            , "hard-currency-icon"
                                            , "building-construction"
                                            , OnCompleteConstructionImmediately
                                            , Complete);
            // This handler is removed again in OnExit, so a timer that finishes after the action
            // has ended no longer reaches it.
            building.BuildingConstructionTimeCompleteEvent += OnBuildingConstructedNaturally;

            AudioManager.PlayRandomAudio("group_building_construction", 0f, false);
        }

        public override void OnExit()
        {
            base.OnExit();

            Owner.Container.ShowHud(true, false);
            building.BuildingConstructionTimeCompleteEvent -= OnBuildingConstructedNaturally;
            WorldUI.Instance.HideInstantCompleteTimerWidget();

            // If the tooltip is active automatically destroy
            if (TooltipManager.ActiveTooltip is HardCurrencySpendConfirmationTooltip)
            {
                // Closes a confirmation opened by OnCompleteConstructionImmediately, so it does
                // not stay up after its anchor widget is hidden.
                TooltipManager.HideTooltip();
            }
        }
        #endregion

        #region Private methods
        private void OnCompleteConstructionImmediately()
        {
            // The cost comes from the building's timer, so it depends on how much time is left.
            int gemsAmount = EconomyManager.GetRushCost("building-construction", building.Timer);

            // When the player lacks the currency, the tap does nothing here.
            if (UIUtil.PremiumCurrencyAvailable(gemsAmount))
            {
                // A confirmation is shown only when the player setting asks for one and the cost
                // is above zero. A free rush goes through at once.
                if (PlayerModel.Instance.ConfirmGemSpend && gemsAmount > 0)
                {
                    TooltipManager.ShowGemSpendConfirmTooltip(WorldUI.Instance.InstantCompleteTimerWidget.transform,
                                                        TooltipManager.TooltipShowSide.BOTTOM,
                                                        ConfirmRushConstruction);
                }
                else
                {
                    ConfirmRushConstruction();
                }
            }
        }
        
        private void ConfirmRushConstruction()
        {
			AudioManager.PlayAudio("sfx_rush_button", 0f, false, false);

			//Analytics tracking
            int gemsAmount = EconomyManager.GetRushCost("building-construction", building.Timer);

			AnalyticsManager.TrackEvent(new ItemHurryTracking(building.Model.BuildingDef.Id,
                                                                     1,
                                                                     CurrencyType.AnalyticsConsts["premium"],
                                                                     gemsAmount,
                                                                     building.Model.BuildingDef.BuildingType,
                                                                     null));

			building.BuildingConstructedEvent -= OnBuildingConstructedNaturally;
			// The currency is spent before the building is constructed.
			PlayerModel.Instance.CurrencyConsume("premium", gemsAmount, null).Apply();
			building.ConstructBuilding(false, 0L);
			Complete();
        }

        private void OnBuildingConstructedNaturally(BaseBuilding building)
        {
			// The handler's parameter shadows the field, so this.building is the building being
			// managed. A different instance is ignored.
			if ( building != this.building ) {
				return; //sanity check
			}

			Complete();
        }
        #endregion
    }
}
