/*
 * Extends the forced-plant tutorial so that menu guidance starts only when the player opens the
 * farm menu from an empty plot. Start resolves the farm, rushes plots that are still growing and
 * subscribes to menu and plot events. The inherited data caching is deferred to the first
 * "FARM_MENU_OPENED" that follows an "EMPTY_FARM_PLOT_SELECTED". That caching replaces the spline
 * hand and speech bubble with a bouncing arrow over the crop's menu item. HandleEvent passes every
 * event to the base first, so planting all plots still completes through the inherited handler.
 * The arrow's visibility follows menu opening, closing and crop drag state.
 */
using System;
using gs;
using Kitty.GameStates.World.Buildings;
using Core;
using Kitty.UI;
using Kitty.Managers;
using UnityEngine;
using gs.data;
using System.Collections.Generic;
using Kitty.DataModel.Buildings;

namespace Kitty.Command
{
    public class FtueFarmPlantCrop : FtueFarmForcePlantCommand
    {
        private bool dataCached = false;
        private bool emptyPlotSelected = false;

        private UIBouncingArrow bouncingArrow;
        private float BOUNCING_ARROW_HEIGHT_OFFSET = 150f; // How much higher the bouncing arrow goes up
        private float BOUNCING_ARROW_BOUNCE_HEIGHT = 10f; // How much the bouncing arrow moves up-down

        public FtueFarmPlantCrop()
        {

        }

        /// <summary>
        /// The inherited start-up is not called here. Farm lookup happens directly, and the rest of
        /// the setup waits for CacheData.
        /// </summary>
        public override void Start()
        {
            //Cache farm building
            CacheFarmBuilding();

            //This only seems like an issue if the player somehow manages to stop a ftue half way through the flow
            //But just in case, all plots should be reset to growing so the ftue cant start half-way through
            foreach (var plot in farmBuilding.FarmPlots)
            {
                // Each plot whose model reports Growing is rushed through RushGood, so no plot
                // stays mid-growth when the tutorial begins.
                if (plot.Model.PlotState == FarmPlotModel.PlotStates.Growing)
                {
                    plot.RushGood();
                }
            }

            // Input flags are re-enabled so the player can freely tap plots and open the menu that
            // the later steps wait for.
            if (action != null)
            {
                action.EnableAllInputFlags();
            }

            GlobalEventDispatcher.Subscribe("FARM_MENU_OPENED", this);
            GlobalEventDispatcher.Subscribe("FARM_MENU_CLOSING", this);
            GlobalEventDispatcher.Subscribe("EMPTY_FARM_PLOT_SELECTED", this);
            GlobalEventDispatcher.Subscribe("FILLED_FARM_PLOT_SELECTED", this);
        }

        /// <summary>
        /// The base completion runs first, then this class's own four subscriptions are dropped and
        /// the arrow is destroyed.
        /// </summary>
        public override void Complete()
        {
            base.Complete();

            GlobalEventDispatcher.Unsubscribe("FARM_MENU_OPENED", this);
            GlobalEventDispatcher.Unsubscribe("FARM_MENU_CLOSING", this);
            GlobalEventDispatcher.Unsubscribe("EMPTY_FARM_PLOT_SELECTED", this);
            GlobalEventDispatcher.Unsubscribe("FILLED_FARM_PLOT_SELECTED", this);
            UIBouncingArrowManager.Destroy(bouncingArrow);
        }

        protected override void CacheData()
        {
            base.CacheData();

            // The base caching may start the spline hand animation, and stopping it here leaves
            // the bouncing arrow as the only pointer.
            StopSplineAnimation();

            if (failedToInit)
            {
                return;
            }

            EnableSpeechBubble(false);

            farmBuildingMenu.WhitelistMenuItem(menuGoodItem);

            // Keeps a single arrow, created against the menu good item cached just above.
            if (bouncingArrow == null)
            {
                bouncingArrow = CreateBouncingArrow();
            }

            // Marks that the one-time setup has run. Later menu openings only refresh the menu
            // references.
            dataCached = true;
        }

        public override void HandleEvent(string eventType, object eventData)
        {
            base.HandleEvent(eventType, eventData);

            switch (eventType)
            {
                case "FARM_MENU_OPENED":
                    {
                        // Example: tapping a filled plot clears the flag, so opening the menu that
                        // way shows nothing. Tapping an empty plot sets it, and the next menu
                        // opening runs CacheData once, or refreshes the menu item and whitelist on
                        // later openings.
                        if (!dataCached && emptyPlotSelected)
                        {
                            CacheData();
                            EnableBouncingArrow(true);
                        }
                        else if (dataCached && emptyPlotSelected)
                        {
                            // The farm menu can be rebuilt between openings, so the menu and its
                            // good item are looked up again before being whitelisted.
                            CacheFarmBuildingMenu();
                            CacheMenuGoodItem();
                            EnableBouncingArrow(true);
                            farmBuildingMenu.WhitelistMenuItem(menuGoodItem);
                        }

                        break;
                    }
                case "FILLED_FARM_PLOT_SELECTED":
                    {
                        // Reset it so that we don't show the arrow when they open the farming
                        // menu by clicking on the filled plot.
                        emptyPlotSelected = false;
                        EnableBouncingArrow(false);
                        break;
                    }
                case "FARM_MENU_CLOSING":
                    {
                        EnableBouncingArrow(false);
                        break;
                    }
                case "EMPTY_FARM_PLOT_SELECTED":
                    {
                        emptyPlotSelected = true;
                        break;
                    }
                // These crop drag events reach this class only after the base CacheData has
                // subscribed to them. Dragging a crop hides the arrow and releasing it shows the
                // arrow again.
                case "FARMING_CROP_SELECTED":
                    {
                        EnableBouncingArrow(false);
                        break;
                    }
                case "FARMING_CROP_RELEASED":
                    {
                        EnableBouncingArrow(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// The arrow sits above the crop's menu item, offset upward by the height offset and facing
        /// south. It bounces vertically with a period of 1.
        /// </summary>
        private UIBouncingArrow CreateBouncingArrow()
        {
            var data = new Dictionary<string, object>();

            gs.data.Data.Set(data, "targetTransform", menuGoodItem.transform);
            gs.data.Data.Set(data, "isTargetUIObject", true);
            gs.data.Data.Set(data, "offset", new Vector3(0f, BOUNCING_ARROW_HEIGHT_OFFSET, 0f));
            gs.data.Data.Set(data, "facingDirection", UIBouncingArrow.FacingDirections.S);
            gs.data.Data.Set(data, "bounceDistance", new Vector2(0, BOUNCING_ARROW_BOUNCE_HEIGHT));
            gs.data.Data.Set(data, "bouncePeriod", 1f);

            return UIBouncingArrowManager.Create(data);
        }

        /// <summary>
        /// Hides the inherited speech bubble without destroying it, and does nothing if none
        /// exists.
        /// </summary>
        private void EnableSpeechBubble(bool enable)
        {
            if (speechBubble != null)
            {
                speechBubble.gameObject.SetActive(enable);
            }
        }

        private void EnableBouncingArrow(bool enable)
        {
            if (bouncingArrow != null)
            {
                bouncingArrow.gameObject.SetActive(enable);
            }
        }
    }
}
