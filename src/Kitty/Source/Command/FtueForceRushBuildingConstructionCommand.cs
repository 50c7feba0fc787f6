using System.Collections.Generic;

using gs;

using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Actions;
using Kitty.Managers;

using UnityEngine;

using Core;

namespace Kitty.Command
{
	/// <summary>
	/// FTUE step that forces the player to rush a building under construction by pointing at the
	/// instant-complete button.
	/// </summary>
	public class FtueForceRushBuildingConstructionCommand : FtueArrowAndDialogBaseCommand, IEventHandler
	{
		private const string INSTANT_COMPLETE_RUSH_BUTTON_OBJECT_ID = "instant-complete-rush-button";
		
		private string buildingId;

		public FtueForceRushBuildingConstructionCommand() : base() {}


		public override void Start() 
		{
			base.Start();

			if (!gs.data.Data.Has<string>(data, BUILDING_ID_KEY))
			{
				logger.Error("Missing building id");
				Complete();
				return;
			}

			buildingId = gs.data.Data.Get<string>(data, BUILDING_ID_KEY);
			Kitty.GameStates.World.Buildings.BaseBuilding building = BuildingManager.GetBuilding(buildingId);
			if (building == null) 
			{	
				logger.Error ("Invalid building id: {0}", buildingId);
				Complete();
				return;
			}
			else 
			{
				// Only acts while the building is Constructing; any other state completes at once.
				if (building.Model.BuildingState != BaseBuildingModel.BuildingStates.Constructing)
				{
					Complete();
					return;
				}

				// Subscribed before forcing the click so the unwrap event for this building ends
				// the step.
				GlobalEventDispatcher.Subscribe("BUILDING_READY_TO_UNWRAP", this, true);

				// The appropriate action has started
				if(AreCurrentActionAndBuildingValid()) 
				{
					ForceClickInstantCompleteRushButton();
				}
				// The building is being constructed, but the player needs to click-it 
				// to proceed (so we do that)
				else 
				{
					if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructing)
					{
						PropertyContainer eventData = new PropertyContainer("building", building);
						// Switches into the constructing-building action first so the rush button
						// exists before it is looked up.
						action.Owner.ActionStateMachine.HandleChangeAction(new ManageConstructingBuildingAction(), eventData);
						ForceClickInstantCompleteRushButton();
					}
					// The building somehow isn't being constructed at all, so just wait for
					// them to click the proper FTUE item to proceed with constructing the 
					// building (at that time, we'll catch the appropriate events above to 
					// centered on them to force-click the "instant fill" button)
					else 
					{
						GlobalEventDispatcher.Subscribe("ACTION_CHANGED_EVENT", this, true);
					}
				}
			}
		}

		/// <summary>
		/// Both events are unsubscribed whichever were subscribed, and colliders are restored if an
		/// action exists.
		/// </summary>
		public override void Complete() 
		{
			base.Complete();

			if (action != null) 
			{
				action.ReturnCollidersToPreviousState();
			}

			GlobalEventDispatcher.Unsubscribe("BUILDING_READY_TO_UNWRAP", this);
			GlobalEventDispatcher.Unsubscribe("ACTION_CHANGED_EVENT", this);
		}

		public void HandleEvent(string eventType, object eventData)
		{
			switch(eventType)
			{
				// Somewhere else, a building has finished its rush and is ready to be unwrapped;
				// break out of this one
				case "BUILDING_READY_TO_UNWRAP":
					// The event carries a building id; events for other buildings are ignored.
					if ((eventData as string) == buildingId) 
					{
						Complete();
					}
					break;

				// Listen for the state to change **to** the state that we're looking for
				case "ACTION_CHANGED_EVENT":
					// Reacts only when the new action manages this command's building.
					if (eventData is ManageConstructingBuildingAction 
							&& (eventData as ManageConstructingBuildingAction).Building.Model.Id == buildingId) 
					{
						// Only be active if it's for our building
						ForceClickInstantCompleteRushButton();
					}
					break;
			}
		}
		
		private void ForceClickInstantCompleteRushButton() 
		{	
			GameObject instantCompleteRushButtonObj = ObjectIdManager.FindGameObjectByObjectId(INSTANT_COMPLETE_RUSH_BUTTON_OBJECT_ID, null);
			// If the button cannot be found, the step ends instead of waiting.
			if (instantCompleteRushButtonObj == null) 
			{
				Complete();
			}
			else 
			{
				// Prevent dragging as part of this FTUE step
				(action.Owner.ActionStateMachine.CurrentState as BaseAction).HandlesInput = false;

				// We don't want people clicking off this menu at all
				action.WhitelistCollidersByObjectId(new List<string>
					{
						INSTANT_COMPLETE_RUSH_BUTTON_OBJECT_ID
					});

				CreateBouncingArrow(instantCompleteRushButtonObj.transform, true);

				CreateNarrativeDialog();
			}
		}

		/// <summary>
		/// True only when the current action is a constructing-building action for this building.
		/// </summary>
		private bool AreCurrentActionAndBuildingValid() 
		{
			ManageConstructingBuildingAction targetAction = action.Owner.ActionStateMachine.CurrentState as ManageConstructingBuildingAction;
			if (targetAction != null && (targetAction as ManageConstructingBuildingAction).Building.Model.Id == buildingId) 
			{	
				return true;
			}

			return false;
		}
	}
}
