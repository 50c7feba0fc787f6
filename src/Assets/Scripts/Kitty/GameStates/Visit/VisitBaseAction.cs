using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Utils;

namespace Kitty.GameStates.Visit
{
    /// <summary>
    /// base action for the VisitState. general functionality that all visit actions must do is typically
    /// handled here for readability and derived action functionality for child expectations.
    /// </summary>
    public class VisitBaseAction : State<VisitState>, IEventHandler
    {
        /// <summary>
        /// <see cref="BARK_TECH_SOCIAL_HELP_LOCKED_LOC_ID"/>
        /// </summary>
        public const string BARK_TECH_SOCIAL_HELP_LOCKED_LOC_ID = "social-help-locked-{0}";

        /// <summary>
        /// <see cref="BUILDING_ACTION_MAP"/>
        /// </summary>
        protected static readonly IDictionary<string, Type> BUILDING_ACTION_MAP = new Dictionary<string, Type>
        {
            { "lockbox",    typeof(Actions.VisitManageLockboxBuildingAction) },
            { "clubhouse",  typeof(Actions.VisitManagerClanBuildingAction) }
        };

        /// <summary>
        /// flag to signal if the action should handle drag events for the world camera
        /// </summary>
        protected bool handlesWorldDrag;

        /// <summary>
        /// flag to signal if the action should handle zoom level for the world camera
        /// </summary>
        protected bool handlesWorldZoom;

        /// <summary>
        /// flag to signal if the action should handle events for buildings
        /// </summary>
        protected bool handlesBuildingSelection;

        /// <summary>
        /// flag to signify if the action should handle application input events
        /// </summary>
        protected bool handlesInput = true;

        /// <summary>
        /// flag to signify if the action should handle application input events
        /// </summary>
        public bool HandlesInput {
            get { return handlesInput; }
            set { handlesInput = value; }
        }

        /// <summary>
        /// flag to signify if the action should handle drag events for the world camera
        /// </summary>
        public bool HandlesWorldDrag {
            get { return handlesWorldDrag; }
            set { handlesWorldDrag = value; }
        }

        /// <summary>
        /// flag to signify if the action should handle zoom level for the world camera
        /// </summary>
        public bool HandlesWorldZoom {
            get { return handlesWorldZoom; }
            set { handlesWorldZoom = value; }
        }

        /// <summary>
        /// flag to signify if the action should handle events for buildings
        /// </summary>
        public bool HandlesBuildingSelection {
            get { return handlesBuildingSelection; }
            set { handlesBuildingSelection = value; }
        }

        /// <summary>
        /// sets foundation for visit action handling
        /// </summary>
        public override void OnEnter ()
        {
            base.OnEnter();

            // The subscription is paired with the Unsubscribe in OnExit. Each entered action stays
            // registered until it exits.
            GlobalEventDispatcher.Subscribe("SET_ACTION_HANDLE_INPUT_EVENT", this, true);
        }

        /// <summary>
        /// clean up the event subscriptions for the interface type
        /// </summary>
        public override void OnExit ()
        {
            base.OnExit();

            GlobalEventDispatcher.Unsubscribe("SET_ACTION_HANDLE_INPUT_EVENT", this);
        }

        /// <summary>
        /// attempts to satisfy input event and respond appropriately
        /// </summary>
        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
        {
            // When input is turned off, every event is dropped, including zoom, drag and clicks.
            if (!handlesInput)
            {
                return;
            }

            base.OnInputEvent(inputEvent, inputEventInfo);

            // With a null argument the base zoom handler changes nothing; the call is a per-event
            // hook that overrides of TryHandleWorldZoom can act on.
            TryHandleWorldZoom(null);

            switch (inputEvent)
            {
                case InputEvents.Clicked:
                    // Get raycast from mouse position
                    Ray rayFromCamera = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position);
                    // The click handlers run in a fixed order and the first one to return true
                    // ends the chain. Train station and timed orders use their own collider layers
                    // and are tried before the generic placeable raycast.
                    if(TryHandleTouch(inputEventInfo))
                    {

                    }
                    else if (TryHandleTrainStationSelection(inputEventInfo, rayFromCamera))
                    {

                    }
                    else if (TryHandleTimedOrderBuildingSelection(inputEventInfo, rayFromCamera))
                    {

                    }
                    else if (TryHandleBuildingSelection(inputEventInfo, rayFromCamera))
                    {

                    }
                    break;

                case InputEvents.DragBegin:
                    // A drag claimed by an override skips the camera drag. Otherwise the camera
                    // drag is pushed only when world drag is enabled.
                    if (TryHandleDragBegin(inputEventInfo))
                    {

                    }
                    else if(handlesWorldDrag)
                    {
                        // The drag action receives the pointer position as its input anchor and a
                        // zero camera anchor.
                        PropertyContainer d = new PropertyContainer();
                        d.Add("inputAnchor", inputEventInfo.Position);
                        d.Add("cameraAnchor", Vector3.zero);
                        stateMachine.PushState(new VisitDragCameraAction(inputEventInfo), d);
                    }
                    break;

                case InputEvents.MouseScroll:
                    TryHandleWorldZoom(inputEventInfo);
                    break;

            }
        }

        /// <summary>
        /// Handler for game events
        /// </summary>
        /// <param name="eventType">Type of event</param>
        /// <param name="eventData">Data if any</param>
        public virtual void HandleEvent(string eventType, object eventData) 
        {
            // While suspended, events are ignored, so SET_ACTION_HANDLE_INPUT_EVENT does not
            // change HandlesInput.
            if (suspended)
            {
                return;
            }

            if(eventType == "SET_ACTION_HANDLE_INPUT_EVENT")
            {
                // The event data is unboxed directly, so anything other than a boxed bool throws
                // InvalidCastException.
                HandlesInput = (bool)eventData;
            }
        }

        /// <summary>
        /// attempt to handle train station selection based on arg values
        /// </summary>
        protected bool TryHandleTrainStationSelection (InputManager.InputEventInfo inputEventInfo, UnityEngine.Ray rayFromCamera)
        {
            if (!handlesBuildingSelection || BuildingManager.TrainStationBuilding == null)
            {
                return false;
            }

            if (BuildingManager.TrainStationBuilding.Model.BuildingState != BaseBuildingModel.BuildingStates.Idling)
            {
                return false;
            }

            RaycastHit raycastHit;
            // NameToLayer gives a layer index, and the shift turns it into a single-bit mask, e.g.
            // index 8 gives 256. An undefined layer name gives -1, and C# masks the shift count,
            // so the mask becomes bit 31 only.
            if (!RaycastUtils.TryRaycastLayer(1<<LayerMask.NameToLayer("TrainStation"), rayFromCamera, out raycastHit))
            {
                return false;   //ray missed hitting the train station collider
            }

            // When the help type is locked, the bark is shown but false is returned, so the same
            // click still goes on to the timed order and generic building handlers.
            if (ShouldShowSocialHelpBarkTech("untimed-order"))
            {
                string cantGiveHelpLocId = string.Format(BARK_TECH_SOCIAL_HELP_LOCKED_LOC_ID, "untimed-order");
                ShowSocialHelpBarkTech(cantGiveHelpLocId, raycastHit.point, InvalidActionType.SocialHelpLocked);
                return false;
            }

            WorldTrainCar trainCar = raycastHit.transform.GetComponent<WorldTrainCar>();
            // Cars without a model, and trains in the REWARD state, are ignored. Only the
            // station's collider layer was hit-tested, so the hit transform may not carry a
            // WorldTrainCar.
            if (trainCar == null || trainCar.TrainCarModel == null || trainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REWARD)
            {
                return false;   //ray missed hitting any train car that is a world train car, or the train is done
            }

            bool thisTrainMatchesHelp = SocialHelpManager.CheckRequestMatchesRequirements(
                Owner.CompletedHelpRequests, "untimed-order",
                trainCar.ParentTrain.TrainModel.Id, trainCar.TrainCarModel.IndexOrderInParentTrain);

            string animationName;

            // A filled car always plays "Jiggle", even when it matches a completed help request.
            if(trainCar.TrainCarModel.Filled)
            {
                animationName = "Jiggle";
            }
            else if (thisTrainMatchesHelp)
            {
                animationName = "OpenJiggle";
            }
            else
            {
                animationName = "SignJiggle";
            }

            // The crate animation plays before the active request lookup, so it also plays on
            // clicks that end up returning false.
            trainCar.Crate.PlayAnimation(animationName);

            SocialHelpManager.SocialHelpRequestEntry untimedHelpRequests;
            untimedHelpRequests = SocialHelpManager.GetRequestEntryMatchingRequirements(Owner.ActiveHelpRequests,
                "untimed-order", trainCar.ParentTrain.TrainModel.Id, trainCar.TrainCarModel.IndexOrderInParentTrain);
            // With no active help request matching this train and car index, no action is opened
            // and the click falls through.
            if (untimedHelpRequests == null)
            {
                return false;
            }

            HandleChangeAction( new Actions.VisitManageTrainStationBuildingAction(),
                                new PropertyContainer(new object[]{ "building", BuildingManager.TrainStationBuilding,
                                                                    "trainCar", trainCar,
                                                                    "helpEntry", untimedHelpRequests }) );
            return true;
        }

        /// <summary>
        /// attempt to handle timed order building selection based on arg values
        /// </summary>
        protected bool TryHandleTimedOrderBuildingSelection (InputManager.InputEventInfo inputEventInfo, UnityEngine.Ray rayFromCamera)
        {
            if (!handlesBuildingSelection || BuildingManager.TimedOrdersBuilding == null)
            {
                return false;
            }

            if (BuildingManager.TimedOrdersBuilding.Model.BuildingState != BaseBuildingModel.BuildingStates.Idling)
            {
                return false;
            }

            RaycastHit raycastHit;
            if (!RaycastUtils.TryRaycastLayer(1<<LayerMask.NameToLayer("TimedOrdersBuilding"), rayFromCamera, out raycastHit))
            {
                return false;   //ray missed hitting the timed orders collider
            }

            if (ShouldShowSocialHelpBarkTech("timed-order"))
            {
                string cantGiveHelpLocId = string.Format(BARK_TECH_SOCIAL_HELP_LOCKED_LOC_ID, "timed-order");
                ShowSocialHelpBarkTech(cantGiveHelpLocId, raycastHit.point, InvalidActionType.SocialHelpLocked);
                return false;
            }

            HandleChangeAction( new Actions.VisitManageTimedOrdersBuildingAction(),
                                new PropertyContainer(new object[]{ "building", BuildingManager.TimedOrdersBuilding }) );
            return true;
        }

        /// <summary>
        /// attempt to handle building selection based on arg values
        /// </summary>
        protected virtual bool TryHandleBuildingSelection (InputManager.InputEventInfo inputEventInfo, UnityEngine.Ray rayFromCamera)
        {
            if (handlesBuildingSelection)
            {
                RaycastHit raycastHit;
                Placeable placeable = RaycastUtils.RaycastPlaceable(rayFromCamera, out raycastHit);
                RegionDef lockedRegion;
                // Placeables without a building, and placeables inside a locked region, are not
                // treated as selectable.
                return
                    placeable != null &&
                    placeable.Building != null &&
                    !placeable.IsInLockedRegion(out lockedRegion) &&
                    TryHandleBuildingClicked(placeable.Building, inputEventInfo.Position, raycastHit);
            }

            return false;
        }

        /// <summary>
        /// handles click on building
        /// </summary>
        protected bool TryHandleBuildingClicked (BaseBuilding building, UnityEngine.Vector2 position, RaycastHit raycastHit)
        {
            VisitManageBuildingAction action = GetManageBuildingAction(building);
            if (action != null)
            {
                action.SelectionRaycast = raycastHit;
                // If the same manage action type is already current for this building, the click
                // is consumed without reopening it and without dispatching BUILDING_SELECTED.
                if (stateMachine.CurrentState != null && 
                    stateMachine.CurrentState.StateData != null && 
                    stateMachine.CurrentState.GetType () == action.GetType () &&
                    (stateMachine.CurrentState.StateData.Get<BaseBuilding> ("building") == building))
                {
                    return true;//clicked on building while manager still open
                }

                PropertyContainer properties = new PropertyContainer(new object[]{ "building", building,
                                                                                   "mouseClickPosition", position } );

                HandleChangeAction(action, properties);

                // The event is dispatched only after the new action has been pushed or changed to.
                GlobalEventDispatcher.DispatchEvent("BUILDING_SELECTED", building.Id);

                return true;
            }
            return false;
        }

        /// <summary>
        /// given a building object will give back the appropriate manage building action
        /// </summary>
        public virtual VisitManageBuildingAction GetManageBuildingAction (BaseBuilding building)
        {
            Type actionType;

            // A null building or an unmapped BuildingType gives null, which makes
            // TryHandleBuildingClicked return false. Each call creates a new instance, so a mapped
            // type needs a parameterless constructor. The as-cast gives null if the type is not a
            // VisitManageBuildingAction.
            return (building == null ||
                    !BUILDING_ACTION_MAP.TryGetValue(building.BuildingType, out actionType) ?
                        null :
                        (Activator.CreateInstance(actionType) as VisitManageBuildingAction) );
        }

        /// <summary>
        /// when the owner has not unlocked this help type, the bark tech is shown instead
        /// </summary>
        private bool ShouldShowSocialHelpBarkTech(string helpType)
        {
            // True means the owner has not unlocked this help type.
            return !(Owner.IsSocialHelpUnlocked(helpType));
        }

        /// <summary>
        /// shows the floating invalid action bark tech with the localized text at the world anchor
        /// </summary>
        protected void ShowSocialHelpBarkTech(string locId, Vector3 worldAnchor, InvalidActionType invalidActionType)
        {
            InvalidActionParams invalidActionParams = new InvalidActionParams()
            {
                Type = invalidActionType,
                WorldAnchor = worldAnchor,
                FloatingText = LocalizationUtils.Get(locId),
            };

            WorldViewerUI.Instance.InvalidActionManager.ShowInvalidAction(invalidActionParams);
        }

        /// <summary>
        /// overwritable method to handle touch events
        /// </summary>
        public virtual bool TryHandleTouch (InputManager.InputEventInfo inputEventInfo)
        {
            return false;
        }

        /// <summary>
        /// overwritable method to handle drag events
        /// </summary>
        public virtual bool TryHandleDragBegin (InputManager.InputEventInfo inputEventInfo)
        {
            return false;
        }

        /// <summary>
        /// attempt to handle world zoom  based on arg values
        /// if input event is null, the sequence is not tryng to zoom the camera
        /// </summary>
        protected virtual void TryHandleWorldZoom (InputManager.InputEventInfo inputEventInfo)
        {
            if (handlesWorldZoom)
            {
                if (inputEventInfo != null)
                {
                    // The scroll delta's x is scaled by 5 and added to the current distance, e.g.
                    // Distance 40 with Delta.x 2 gives 50. 0.15f is passed as the second argument.
                    WorldCamera.ActiveInstance.SetCameraDistance(WorldCamera.ActiveInstance.Distance + (inputEventInfo.Delta.x * 5f), 0.15f);
                }
            }
        }

        /// <summary>
        /// pushes the action over the idle action, otherwise replaces the current action
        /// </summary>
        protected virtual void HandleChangeAction (VisitBaseAction action, PropertyContainer properties)
        {
            // Over the idle action the new action is pushed, which leaves idle underneath. Any
            // other current action is replaced, so manage actions do not stack on each other.
            if (stateMachine.CurrentState is Actions.VisitIdleAction)
            {
                stateMachine.PushState(action, properties);
            }
            else
            {
                stateMachine.ChangeState(action, properties);
            }
        }
    }
}
