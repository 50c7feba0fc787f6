using Core;
using UnityEngine;
using gs;
using System;
using gs.util;
using System.Collections.Generic;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.DataModel;

namespace Kitty.Command
{   
    /*
     * Forces an action within the farm building using the harvest brush tool
     * On completion,  this command will reset the local state of the farm back to its original state
     * This command replaces the farm building's saved state for the duration of the command so you need to persist any 
     * changes to the saved state after this command completes
     */
    public class FtueFarmForceHarvestCommand:FtueFarmForceActionBaseCommand
    {        
        /// <summary>
        /// Dispose destroys the spline animation by this id, so it must differ from the ids used by
        /// other commands.
        /// </summary>
        private const string SPLINE_ANIMATION_ID = "SplineAnimation_FtueFarmForceHarvestCommand";
        
        /// <summary>
        /// Running total of the bonus-modified xp from each harvest event. Complete takes it back.
        /// </summary>
        private long xpGranted = 0;
        /// <summary>
        /// Every item reported by FARMING_CROP_HARVESTED, in arrival order. Only items with a known
        /// GoodsDef are kept.
        /// </summary>
        private List<ItemManager.ItemVO> harvestedItems = new List<ItemManager.ItemVO>();
        
        public FtueFarmForceHarvestCommand ()
        {
            
        }

        public override void Start ()
        {
            base.Start ();

            //A Failed init means the farm menu or harvest tool weren't found or is null
            if (failedToInit)
            {
                return;
            }
            
            GlobalEventDispatcher.Subscribe ("FARMING_ALL_PLOTS_CLEARED", this);
            GlobalEventDispatcher.Subscribe ("FARMING_TOOL_SELECTED", this);
            GlobalEventDispatcher.Subscribe ("FARMING_TOOL_RELEASED", this);
            GlobalEventDispatcher.Subscribe ("FARMING_CROP_HARVESTED", this);
            
            // The hand widget copies the harvest tool's texture and size, and sits one depth above
            // the tool so it draws on top.
            var harvestToolTexture = farmBuildingMenu.HarvestTool.GetComponent<UITexture>();
            var harvestToolUIImage = CreateUI2DSprite(harvestToolTexture.mainTexture);

            //The finger image is added as a child to the farm menu so we need to cache the tools position relative to the farm menu
            handWidget = CreateFTUEHandWidget(farmBuildingMenu.transform, farmBuildingMenu.HarvestTool.GetComponent<UIWidget>().depth + 1, harvestToolUIImage, harvestToolTexture.width, harvestToolTexture.height);
          
            //Create the spline animation controller
            splineAnimation = CreateSplineAnimation (SPLINE_ANIMATION_ID);

            //Start the spline animation
            StartSplineAnimation();
            
            // The dialog is optional and is created only when Data holds a dialog id.
            if (gs.data.Data.Has<string>(Data, DIALOG_ID_KEY))
            {
                CreateNarrativeDialog();
            }
        }
        
        public override void Complete ()
        {   
            // Unsubscribing before base.Complete stops farming events from reaching this command
            // while it finishes.
            UnscribeFromAllEvents();

            base.Complete ();

            for(int i = 0; i < harvestedItems.Count; i++)
            {
                //Uses the actual state of the crop and goods to determine how many goods were harvested and thus how much xp was awarded
                //Any possible harvest bonuses were accounted for and a seperate call to remove the 'bonus' doesn't need to occur
                ItemReverterManager.AddGoodItem(harvestedItems[i].Id, -harvestedItems[i].Quantity);
            }
            
            //Remove the xp granted amount
            ItemReverterManager.AddXpItem((int)-xpGranted);

            // Teardown runs after the reverter entries are queued, so the widget and spline go
            // last.
            Dispose ();
        }

        public override void FailedComplete ()
        {  
            UnscribeFromAllEvents();
            base.FailedComplete();
            
            // The same teardown runs on failure, so the widget and spline do not outlive the
            // command.
            Dispose ();
        }

        /// <summary>
        /// Applies the harvest without the player. It grants one unit of the first plot's good,
        /// plus its xp, once per plot, then clears the plots. With 4 plots and 10 xp unchanged by
        /// bonuses, that gives 4 goods and 40 xp.
        /// </summary>
        public override void AutoRun ()
        {   
            //First we need to get the harvest instructions which are found in Data. Because 'Data' is a reference to the SaveData within Command
            //We'll reset Data at the end so this function doesn't actually save any changes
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
            
            if (farmBuilding != null)
            {         
                //Grant the harvest of the first plot's crop once for every plot
                for(var i = 0; i < farmBuilding.FarmPlots.Length; i++)
                {
                    var plot = farmBuilding.FarmPlots[0];

                    var goodDef = GoodsManager.GetGoodsDef(plot.GoodId);

                    // Every pass reads the same plot. If its good has no definition, no pass
                    // grants anything, but the plots are still cleared.
                    if (goodDef == null)
                    {
                        continue;
                    }

                    var ctx = InventoryManager.AddInventoryItem(goodDef.Id, 1);
                    if (ctx != null)
                    {
                        ctx.Apply();
                    }

                    //Calculate the amount of xp this harvest will award
                    long xpAmount = (long)BuildingBonusManager.GetBonusModifiedValue(farmBuilding.Id, "production-increased-xp", goodDef.ProductionXPGranted);

                    //Apply the xp to the player
                    PlayerModel.Instance.AddXp(xpAmount).Apply();
                }

                farmBuilding.ClearPlots(null);
            }

            // base.AutoRun runs even when no farm building was resolved.
            base.AutoRun();
        }

        protected override SplineAnimationManager.SplineAnimationPoint GetStartingSplinePoint ()
        {
            //No id is needed as its not tied to a building
            var point = GetRelativeUIPoint (farmBuildingMenu.transform, farmBuildingMenu.HarvestTool.transform.position);
            SplineAnimationManager.SplineAnimationPoint splinePoint = new SplineAnimationManager.SplineAnimationPoint (null, point);  

            return splinePoint;
        }
        
        public override void HandleEvent (string eventType, object eventData)
        {   
            if (eventType == "FARMING_ALL_PLOTS_CLEARED")
            {
                //Forced harvest complete, finished
                Complete ();
            }
            else if(eventType == "FARMING_TOOL_SELECTED")
            {
                //Player has picked up the harvest tool, stop the guiding animation and close the dialog
                                
                StopSplineAnimation();
                DestroyNarrativeDialog();
            }
            else if(eventType == "FARMING_TOOL_RELEASED")
            {
                //Restart the harvest animation
                StartSplineAnimation();
            }
            else if(eventType == "FARMING_CROP_HARVESTED")
            {   
                // Null payloads and payloads of other types are ignored without logging.
                if (eventData != null && eventData is ItemManager.ItemVO)
                {   
                    var itemVO = eventData as ItemManager.ItemVO;
                    var goodDef = GoodsManager.GetGoodsDef(itemVO.Id);

                    if( goodDef != null)
                    {
                        harvestedItems.Add(itemVO);
                        
                        //Undo the harvest by removing the harvested goods of this type
                        ItemReverterManager.AddGoodItem(goodDef.Id, itemVO.Quantity);

                        //Undo the harvest by removing the xp that was granted
                        //Calculate the amount of xp this harvest will award
                        long xp = (long)BuildingBonusManager.GetBonusModifiedValue(farmBuilding.Id, "production-increased-xp", goodDef.ProductionXPGranted);
                        // The total is kept as a long. Each event's xp is cast to int on its own
                        // for the reverter entry.
                        xpGranted += xp;
                        ItemReverterManager.AddXpItem((int)xp);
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
            GlobalEventDispatcher.Unsubscribe ("FARMING_ALL_PLOTS_CLEARED", this);
            GlobalEventDispatcher.Unsubscribe ("FARMING_TOOL_SELECTED", this);
            GlobalEventDispatcher.Unsubscribe ("FARMING_TOOL_RELEASED", this);
            GlobalEventDispatcher.Unsubscribe ("FARMING_CROP_HARVESTED", this);
        }

        /// <summary>
        /// Handles a failed init, where the hand widget or spline may never have been created.
        /// </summary>
        public override void Dispose ()
        {
            if (handWidget != null)
            {
                handWidget.Dispose();

                //Destroy finger image
                GameObject.Destroy(handWidget.gameObject);
            }

            //Remove the spline integration
            if (splineAnimation != null)
            {
                SplineAnimationManager.DestroySplineAnimation(SPLINE_ANIMATION_ID);
            }
        }

        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<FtueFarmForceHarvestCommand>();
    }
}
