using Core;
using UnityEngine;
using gs;
using System;
using gs.util;
using System.Collections.Generic;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.DataModel;
using Kitty.GameStates.World;

namespace Kitty.Command
{   
    /*
     * Forces an action within the farm building using the plant brush tool
     * On completion,  this command will reset the local state of the farm back to its original state
     * This command replaces the farm building's saved state for the duration of the command so you need to persist any 
     * changes to the saved state after this command completes
     */
    public class FtueFarmForcePlantCommand:FtueFarmForceActionBaseCommand
    {
        /// <summary>
        /// Dispose destroys the spline animation by this id, so it must differ from the ids used by
        /// other commands.
        /// </summary>
        private const string SPLINE_ANIMATION_ID = "SplineAnimation_FtueFarmForcePlantCommand";

        /// <summary>
        /// Data key holding the id of the good to plant.
        /// </summary>
        public const string PLANT_CROP_KEY = "plant-crop";
        
        protected GoodsDef goodDefToPlant;
        protected FarmBuildingMenuGoodItem menuGoodItem;
        
        protected string plantCropId;
        
        /// <summary>
        /// Every item reported by FARMING_CROP_PLANTED whose ItemDef is a GoodsDef. Complete uses
        /// these to queue coin entries for their soft costs.
        /// </summary>
        protected List<ItemManager.ItemVO> plantedItems = new List<ItemManager.ItemVO>();
        
        public FtueFarmForcePlantCommand ()
        {
            
        }

        public override void Start ()
        {
            base.Start ();
        }
        
        public override void Complete ()
        {   
            // Unsubscribing before base.Complete stops farming events from reaching this command
            // while it finishes.
            UnscribeFromAllEvents();
            
            base.Complete ();
            
            for (int i = 0; i < plantedItems.Count; i++)
            {
                //Remove the goods as they were removed optimistically by the UI 
                //so we don't let the player replay these missed transactions
                var goodDef = plantedItems[i].ItemDef as GoodsDef;
                // goodDef cannot be null here, because HandleEvent only records items whose
                // ItemDef is a GoodsDef.
                string buildCostType;
                long buildCostAmount;

                goodDef.GetBuildCostData(out buildCostType, out buildCostAmount);

                // Only soft costs above zero get an entry. A 20-coin crop gets +20 here, against
                // the -20 queued when it was planted.
                if (buildCostType == "soft" && buildCostAmount > 0)
                {
                    ItemReverterManager.AddCoinItem((int)buildCostAmount);
                }
            }
            
            Dispose ();
        }

        /// <summary>
        /// Validates the crop, finds its menu item, then subscribes and builds the hand widget and
        /// spline. Any missing piece stops it early.
        /// </summary>
        protected override void CacheData ()
        {   
            base.CacheData ();

            if (failedToInit)
            {
                return;
            }
            
            plantCropId = gs.data.Data.Opt<string>(Data, PLANT_CROP_KEY, null);

            if (!String.IsNullOrEmpty (plantCropId))
            {
                goodDefToPlant = GoodsManager.GetGoodsDef(plantCropId);
            }
            
            if (goodDefToPlant == null)
            {
                logger.Error("The GoodsDef with id '{0}' for farm '{1}' is null or couldn't be found!", plantCropId, farmId);
                FailedComplete();
                return;
            }
            
            CacheFarmBuildingMenu();
            CacheMenuGoodItem();

            // CacheMenuGoodItem has already called FailedComplete when the item is missing, so
            // this only returns.
            if (menuGoodItem == null)
            {
                return;
            }

            farmBuildingMenu.WhitelistMenuItem(menuGoodItem);

            // Events are subscribed only after every lookup has succeeded.
            GlobalEventDispatcher.Subscribe ( "FARMING_ALL_PLOTS_FILLED", this);
            GlobalEventDispatcher.Subscribe ( "FARMING_CROP_SELECTED", this);
            GlobalEventDispatcher.Subscribe ( "FARMING_CROP_RELEASED", this);
            GlobalEventDispatcher.Subscribe ( "FARMING_CROP_PLANTED", this);
            
            //This finger image will be a 'child' of the good item in the menu
            handWidget = CreateFTUEHandWidget(farmBuildingMenu.transform, menuGoodItem.GetComponent<UIWidget>().depth + 1, goodDefToPlant.IconAssetId, menuGoodItem.GetComponent<UIWidget>().width, menuGoodItem.GetComponent<UIWidget>().height);
            
            //Create the spline animation controller
            splineAnimation = CreateSplineAnimation (SPLINE_ANIMATION_ID);
            
            if (gs.data.Data.Has<string>(Data, DIALOG_ID_KEY))
            {
                CreateNarrativeDialog();
            }

            // When startFtueOnBuildingClick is set, the plot timers are not paused and the guiding
            // animation is not started here.
            if (!startFtueOnBuildingClick)
            {
                PausePlotVisualTimers();

                //The queue this command is sitting is not tied to a building.
                StartSplineAnimation();
            }
        }

        /// <summary>
        /// Re-resolves the good definition on every call. FtueFarmPlantCrop calls this again each
        /// time the farm menu reopens.
        /// </summary>
        protected void CacheMenuGoodItem()
        {
            goodDefToPlant = GoodsManager.GetGoodsDef(plantCropId);
            
            if (goodDefToPlant == null)
            {
                logger.Error("The GoodsDef with id '{0}' for farm '{1}' is null or couldn't be found!", plantCropId, farmId);
                FailedComplete();
                return;
            }

            // The menu lists only crops this farm can produce, so null means the crop is not one
            // of them.
            menuGoodItem = farmBuildingMenu.GetMenuGoodItem(goodDefToPlant.Id);
            
            if (menuGoodItem == null)
            {
                logger.Error("The crop of type '{0}' can not be produced at farm '{1}'!", plantCropId, farmId);
                FailedComplete();
            }
        }
        
        public override void FailedComplete ()
        {  
            UnscribeFromAllEvents();
            base.FailedComplete();
                      
            Dispose ();
        }

        /// <summary>
        /// Plants without the player. It charges the soft cost once per plot, then fills every plot
        /// with the crop.
        /// </summary>
        public override void AutoRun ()
        {   
            //First we need to get the plant instruction which is found in Data. Because 'Data' is a reference to the SaveData within Command
            //We'll reset Data at the end so this function doesn't actually save any changes
            plantCropId = gs.data.Data.Opt<string> (Data, PLANT_CROP_KEY, null);

            if (!String.IsNullOrEmpty (plantCropId))
            {
                goodDefToPlant = GoodsManager.GetGoodsDef(plantCropId);
            }
            
            farmId = gs.data.Data.Opt<string>(Data, BUILDING_ID_KEY, null); 
            
            //Cache the farm building
            if (!String.IsNullOrEmpty (farmId))
            {
                var building = BuildingManager.GetBuilding(farmId);

                if (building != null && building is FarmBuilding)
                {
                    farmBuilding = building as FarmBuilding;
                }
            }
            
            if (farmBuilding != null && goodDefToPlant != null)
            {   
                //First remove any soft currency
                string buildCostType;
                long buildCostAmount;
                goodDefToPlant.GetBuildCostData(out buildCostType, out buildCostAmount);
                
                // Costs that are not soft, or are zero, are not charged.
                if (buildCostType == "soft" && buildCostAmount > 0)
                {
                    // The cast applies before the multiply. A 20-coin crop on a 6-plot farm
                    // consumes 120 coins.
                    var currencyCtx = PlayerModel.Instance.CurrencyConsume(buildCostType, (int)buildCostAmount * farmBuilding.FarmPlots.Length);
                    currencyCtx.Apply();
                }

                //Instruct the farm to fill all its plots
                farmBuilding.FillPlots(goodDefToPlant.Id);
            }

            // base.AutoRun runs even when the farm or the crop was not resolved.
            base.AutoRun();
        }
        
        /// <summary>
        /// Paused while the guide runs. Dispose resumes them whenever a farm building was cached.
        /// </summary>
        private void PausePlotVisualTimers()
        {
            for(var i = 0; i < farmBuilding.FarmPlots.Length; i++)
            {   
                var plot = farmBuilding.FarmPlots[i];
                plot.PauseVisualTimer();
            }
        }

        private void ResumePlotVisualTimers()
        {
            for(var i = 0; i < farmBuilding.FarmPlots.Length; i++)
            {   
                var plot = farmBuilding.FarmPlots[i];
                plot.ResumeVisualTimer();
            }
        }

        protected override void OnSplineAnimationPointReached (SplineAnimationManager.SplineAnimationPoint splinePoint)
        {
            base.OnSplineAnimationPointReached (splinePoint);

            //Sometimes the spline animation is still running when the command is complete
            if (handWidget == null || handWidget.gameObject.activeInHierarchy == false)
            {
                return;
            }
            
            //If target is a plot
            var plot = farmBuilding.GetPlotById(splinePoint.Id);

            // Only empty plots get the planting preview. Plots already planted keep their state.
            if (plot != null && plot.PlotVisualState == FarmPlot.PlotVisualStates.Empty)
            {   
                //Show the planting preview of the target crop on the plot
                plot.Visual.ChangeState(goodDefToPlant.Id, FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.PlantingTutorial]);
            }
        }

        protected override SplineAnimationManager.SplineAnimationPoint GetStartingSplinePoint ()
        {
            var point = GetRelativeUIPoint (farmBuildingMenu.transform, menuGoodItem.transform.position);

            //No id is needed as its not tied to a building
            SplineAnimationManager.SplineAnimationPoint splinePoint = new SplineAnimationManager.SplineAnimationPoint (null, point);  

            return splinePoint;
        }
        
        protected override void OnSplineAnimationComplete ()
        {   
            // Plot visuals are refreshed only while the hand widget is visible in the hierarchy.
            if (handWidget.gameObject.activeInHierarchy == false)
            {
                return;
            }
            
            farmBuilding.UpdatePlotVisuals();
        }
        
        public override void HandleEvent (string eventType, object eventData)
        {   
            if (eventType == "FARMING_ALL_PLOTS_FILLED")
            {
                //Forced plant complete, finished
                Complete ();
            }
            else if(eventType == "FARMING_CROP_SELECTED")
            {
                //Player has picked up the crop, stop the guiding animation and close the dialog
                
                StopSplineAnimation();
                farmBuilding.UpdatePlotVisuals();
                DestroyNarrativeDialog();
            }
            else if( eventType == "FARMING_CROP_RELEASED")
            {
                //Restart the plant animation
                StartSplineAnimation();
                
                farmBuilding.UpdatePlotVisuals();
            }
            else if(eventType == "FARMING_CROP_PLANTED")
            {   
                if (eventData != null && eventData is ItemManager.ItemVO)
                {   
                    var itemVO = eventData as ItemManager.ItemVO;
                    
                    if(itemVO.ItemDef is GoodsDef)
                    {
                        // Recorded before the coin entry, so Complete can queue the opposite entry
                        // for the same item.
                        plantedItems.Add(itemVO);
                        
                        //Remove the goods as they were removed optimistically by the UI 
                        //so we don't let the player replay these missed transactions
                        var goodDef = itemVO.ItemDef as GoodsDef;
                        string buildCostType;
                        long buildCostAmount;

                        goodDef.GetBuildCostData(out buildCostType, out buildCostAmount);

                        if (buildCostType == "soft" && buildCostAmount > 0)
                        {
                            ItemReverterManager.AddCoinItem((int)-buildCostAmount);
                        }
                    }
                    else
                    {
                        logger.Error("Expecting a GoodsDef for ItemVO with id '{0}' but receieved null or another type!", itemVO.Id);
                    }
                }
            }
        }
        
        private void UnscribeFromAllEvents()
        {
            GlobalEventDispatcher.Unsubscribe("FARMING_ALL_PLOTS_FILLED", this);
            GlobalEventDispatcher.Unsubscribe("FARMING_CROP_SELECTED", this);
            GlobalEventDispatcher.Unsubscribe("FARMING_CROP_RELEASED", this);
            GlobalEventDispatcher.Unsubscribe("FARMING_CROP_PLANTED", this);
        }

        public override void Dispose ()
        {
            if (handWidget != null)
            {
                handWidget.Dispose();
                
                //The hand widget is created as a child of the farm building menu's good item
                handWidget.transform.SetParent (null);
                
                //Destroy finger image
                GameObject.Destroy(handWidget.gameObject);
            }

            //Remove the spline integration
            if (splineAnimation != null)
            {
                SplineAnimationManager.DestroySplineAnimation(SPLINE_ANIMATION_ID);
            }
            
            //If the ftue targeted a farm we need to set the states back to growing
            //Cached farm building will be null if the ftue starts when the farm building queue reaches it
            if (farmBuilding != null)
            {
                ResumePlotVisualTimers();
            }
        }
    }
}
