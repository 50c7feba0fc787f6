/*
 * Forces the player to rush one growing crop on a farm during the tutorial. Start reads the farm
 * id and crop id from the command data and requires the building to be a farm that is producing.
 * It then highlights the "farmplotrushbutton" object with an arrow and dialog and listens for
 * crop-rushed and crop-grown events. Rushing the named crop completes the command. If the crop
 * finishes growing first, or the farm is idle at start, the crop is tracked as "goodrushed" anyway
 * and the failure path runs. That path also completes any RushHarvestFarmPlotAction the owner is
 * in.
 */
using System;
using UnityEngine;
using Core;
using gs;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Tracking;
using Kitty.GameStates.World.Actions;
using Kitty.DataModel;
using System.Collections.Generic;

namespace Kitty.Command
{
    public class FtueFarmForceRushCommand : FtueArrowAndDialogBaseCommand, IEventHandler
    {
        public const string RUSH_CROP_KEY = "rush-crop";
        private string rushCropId;
        private string farmId;
        private FarmBuilding farmBuilding;
        
        public FtueFarmForceRushCommand()
        {
        }

        public override void Start()
        {
            base.Start();

            // Each missing or invalid input goes through FailedComplete, which ends the command
            // without any listeners subscribed.
            farmId = gs.data.Data.Opt<string>(Data, BUILDING_ID_KEY, null);
            if (String.IsNullOrEmpty(farmId))
            {
                logger.Error("The building-id was null!");
                FailedComplete();
                return;
            }

            rushCropId = gs.data.Data.Opt<string>(Data, RUSH_CROP_KEY, null);
            if (String.IsNullOrEmpty(rushCropId))
            {
                logger.Error("The rush-crop id is missing");
                FailedComplete();
                return;
            }			

            farmBuilding = GetFarmBuilding();
            if (farmBuilding == null)
            {
                logger.Error("Building with id {0} doesn't exist or isn't a farm", farmId);
                FailedComplete();
                return;
            }
            
            //If the farm is not producing, return early and track the crop as rushed
            if (!farmBuilding.IsProducingGoods())
            {
                // An idle farm counts the step as done for tracking, using the same "goodrushed"
                // path as a crop that grew on its own.
                ActionTracker.Track(ActionTracker.ConstructPath(rushCropId, "goodrushed"));
                FailedComplete();
                return;
            }

            // False when the rush button object cannot be found, for example if the rush UI is not
            // open.
            if(!ForceClickInstantCompleteRushButton())
            {
                FailedComplete();
                return;
            }

            AddEventListeners();
        }

        /// <summary>
        /// Listeners are removed after base completion, so this is safe both from HandleEvent and
        /// from FailedComplete.
        /// </summary>
        public override void Complete()
        {           
            base.Complete();

            RemoveEventListeners();
        }

        /// <summary>
        /// If the owner's state machine is currently in a RushHarvestFarmPlotAction, that state is
        /// completed first so the player is not left inside the rush flow. The command is then
        /// completed normally.
        /// </summary>
        public void FailedComplete()
        {
            var currentActionState = action.Owner.ActionStateMachine.CurrentState as RushHarvestFarmPlotAction;

            if (currentActionState != null)
            {
                currentActionState.Complete();
            }

            RemoveEventListeners();
            Complete();
        }
        
        private void AddEventListeners()
        {
            GlobalEventDispatcher.Subscribe("FARMING_CROP_GROWN", this);
            GlobalEventDispatcher.Subscribe("FARMING_CROP_RUSHED", this);
        }
        
        private void RemoveEventListeners()
        {
            GlobalEventDispatcher.Unsubscribe("FARMING_CROP_GROWN", this);
            GlobalEventDispatcher.Unsubscribe("FARMING_CROP_RUSHED", this);
        }

        /// <summary>
        /// Re-resolves the farm on every call and reports true only while that farm is producing
        /// goods. A missing or non-farm building gives false.
        /// </summary>
        public override bool ShouldExecutePreviousCommands()
        {
            farmBuilding = GetFarmBuilding();

            if (farmBuilding == null) 
            {                
                return false;
            }

           return farmBuilding.IsProducingGoods();
        }

        /// <summary>
        /// Re-reads the building id from Data each time and overwrites farmId. Any building that is
        /// not a FarmBuilding yields null.
        /// </summary>
        private FarmBuilding GetFarmBuilding()
        {
            farmId = gs.data.Data.Opt<string>(Data, BUILDING_ID_KEY, null);
            var building = BuildingManager.GetBuilding(farmId);

            if (building != null && building is FarmBuilding)
            {
                return building as FarmBuilding;
            }

            return null;
        }

        public void HandleEvent(string eventType, object eventData)
        {
            if (eventType == "FARMING_CROP_RUSHED")
            {
                // The event data is compared as a string; non-string data becomes null and matches
                // only if rushCropId were null, which Start rules out.
                if (eventData as string == rushCropId)
                {
                    Complete();
                }
            }
            else if (eventType == "FARMING_CROP_GROWN")
            {
                // The crop grew without being rushed, so the step is tracked as rushed and ended
                // through the failure path.
                if (eventData as string == rushCropId) 
                {
                    ActionTracker.Track(ActionTracker.ConstructPath(rushCropId, "goodrushed"));
                    FailedComplete();
                }
            }
        }
		
		private bool ForceClickInstantCompleteRushButton()
        {	
            var rushGameObject = ObjectIdManager.FindGameObjectByObjectId("farmplotrushbutton");
			
			if(rushGameObject == null)
			{
				return false;
			}
			
            // Input is limited to the rush button before the arrow and dialog appear, so nothing
            // else can be tapped while they show.
            action.WhitelistCollidersByObjectId(new List<string>{"farmplotrushbutton"});
            CreateBouncingArrow(rushGameObject.transform, true);
            CreateNarrativeDialog();

            return true;
		}
    }
}
