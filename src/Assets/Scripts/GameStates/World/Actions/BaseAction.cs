/*
 * Routes player input in the world view to the right follow-up action, and serves as the shared
 * base for every world action state. OnEnter computes the physics layer masks and subscribes to
 * two global events, and OnExit unsubscribes them. OnInputEvent sorts raw input by type. A
 * touch-begin may start a long press on a placeable, which Update advances until it switches to an
 * edit action. A click runs a fixed chain of handlers (subclass hook, character, kitten, building,
 * train station, world interactables, grid cell) until one claims it. The protected flags decide
 * which handlers may run, and HandleChangeAction pushes the chosen action over an IdleAction or
 * replaces the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.Regions;
using Kitty.Managers;
using Kitty.Misc;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
    /// <summary>
    /// Abstract world-state action. Subclasses turn on the handlers they need through the protected
    /// flags and may override the TryHandle hooks to claim input before the default chain runs.
    /// </summary>
    public abstract class BaseAction : State<WorldState>, IEventHandler
    {
        /// <summary>
        /// Fraction of the long-press duration that must pass before the edit progress bar appears.
        /// Update computes progress = elapsed / longPressDuration, so with a 1 s long press the bar
        /// appears after 0.35 s and the edit action opens at 1 s.
        /// </summary>
        protected const float LONG_PRESS_UI_THRESHOLD = 0.35f;

        /// <summary>
        /// Multiplier on the scroll delta added to the camera distance in TryHandleWorldZoom. A
        /// Delta.x of 0.2 moves the distance by 1.
        /// </summary>
        public const float MOUSE_WHEEL_ZOOM_SPEED = 5f;

        /// <summary>
        /// Tween time in seconds passed to SetCameraDistance, so each wheel step eases in rather
        /// than jumping.
        /// </summary>
        public const float MOUSE_WHEEL_TWEEN_DUR = 0.15f;
        
        /// <summary>
        /// Format key whose {0} is filled with the building definition id by string.Format before
        /// localization lookup.
        /// </summary>
        public const string BARK_TECH_BUILDING_BROKEN_LOC_ID = "bark-tech-building-broken-{0}";
        
        public const string BARK_TECH_BUILDING_QUEST_LOCKED_LOC_ID = "bark-tech-building-quest-locked-{0}";

        public const string BARK_TECH_BUILDING_MISSING_CHARACTER_LOC_ID = "bark-tech-building-missing-character-{0}";
        
        /// <summary>
        /// Not a format string: it is looked up as a key directly, and the level number is put in
        /// through the {LEVEL} entry of the substitution dictionary.
        /// </summary>
        public const string BARK_TECH_BUILDING_LEVEL_LOCKED_LOC_ID = "unlocks-at-level";

        /// <summary>
        /// Placeable under the current touch-begin while a long press may still turn into editing.
        /// It is non-null only between a qualifying touch-begin and the next clear, edit switch or
        /// deselecting input.
        /// </summary>
        protected Placeable selectedPlaceable;

        /// <summary>
        /// Seconds the current long press has lasted. It grows only in Update while a placeable is
        /// selected, and it is reset to zero on each new selection and on Suspend.
        /// </summary>
        protected float totalTimeElapsed;

        /// <summary>
        /// Master input gate: when false, OnInputEvent returns before any handling. It starts true
        /// and can be switched through the HandlesInput property or the
        /// SET_ACTION_HANDLE_INPUT_EVENT event.
        /// </summary>
        protected bool handlesInput = true;

        /// <summary>
        /// Long-press length copied from InputManager at selection time; it is the divisor for
        /// progress in Update.
        /// </summary>
        float longPressDuration;

        /// <summary>
        /// The feature flags below default to false, so a new action handles nothing beyond the
        /// master gate until a subclass or EnableAllInputFlags turns them on.
        /// </summary>
        protected bool handlesWorldDrag;

        protected bool handlesWorldZoom;

        protected bool handlesPlaceableSelection;

        protected bool handlesBuildingSelection;

        protected bool handlesCharacterSelection;

        protected bool handlesKittenSelection;

        /// <summary>
        /// Not set by EnableAllInputFlags; a subclass must enable it for
        /// TryHandleWorldInteractables to run.
        /// </summary>
        protected bool handlesWorldInteractables;

        protected bool handlesCellSelection;

        protected bool handlesQuestProductionSwap;

        /// <summary>
        /// Single-bit layer masks built in OnEnter from layer names; they stay zero until OnEnter
        /// has run.
        /// </summary>
        protected int gridLayerMask;

        protected int characterLayerMask;

        protected int kittenLayerMask;

        public bool pinchZoomActive;

        /// <summary>
        /// Static, so it is shared by all action instances. It holds the id of the building whose
        /// last collection attempt could not collect, so a repeated tap on that building falls
        /// through to opening it.
        /// </summary>
        public static string LastFailedCollectionBuildingId;

        protected BaseAction()
        {
        }

        /// <summary>
        /// Turns on eight flags. handlesWorldInteractables and handlesQuestProductionSwap are left
        /// as they are.
        /// </summary>
        public void EnableAllInputFlags()
        {
            handlesWorldDrag = true;
            handlesWorldZoom = true;
            handlesCellSelection = true;
            handlesInput = true;
            handlesPlaceableSelection = true;
            handlesBuildingSelection = true;
            handlesCharacterSelection = true;
            handlesKittenSelection = true;
        }

        /// <summary>
        /// Layer masks are resolved here rather than in the constructor. Subscriptions made here
        /// are paired with the Unsubscribe calls in OnExit.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            
            gridLayerMask = 1 << LayerMask.NameToLayer("Grid");
            kittenLayerMask = 1 << LayerMask.NameToLayer("Kitten");
            characterLayerMask = 1 << LayerMask.NameToLayer("Character");

            GlobalEventDispatcher.Subscribe("SET_ACTION_HANDLE_INPUT_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("PRODUCTION_GOOD_COLLECTED", this, true);
        }

        /// <summary>
        /// Runs every frame: debug zoom keys, then long-press progress for a selected placeable.
        /// </summary>
        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            if (handlesWorldZoom == true)
            {
                // W snaps the camera distance to 1 and S to 0, with no tween, only while zoom
                // handling is on.
                if (InputManager.IsKeyDown(KeyCode.W))
                {
                    WorldCamera.ActiveInstance.Distance = 1f;
                }

                if (InputManager.IsKeyDown(KeyCode.S))
                {
                    WorldCamera.ActiveInstance.Distance = 0f;
                }
            }

            // Long press is tracked only while a placeable was kept by TryHandlePlaceableSelection
            // and no later input has cleared it.
            if (handlesPlaceableSelection && selectedPlaceable != null)
            {
                this.totalTimeElapsed += elapsed;
                // Example: with longPressDuration 0.5 s, after 0.2 s progress is 0.4, so the bar
                // shows 40 %. At 0.5 s progress reaches 1 and the edit action opens. Below 0.35
                // nothing is shown.
                float progress =  this.totalTimeElapsed / this.longPressDuration;
                if (progress >= LONG_PRESS_UI_THRESHOLD)
                {
                    if (progress >= 1f)
                    {
                        PropertyContainer container = new PropertyContainer();
                        container.Add("placeable", this.selectedPlaceable);
                        // Repeatable buildings get their own edit action; other placeables use the
                        // general one. The placeable travels in the "placeable" property.
                        if (this.selectedPlaceable.Building is BaseRepeatableBuilding)
                        {
                            this.HandleChangeAction(new EditRepeatablePlaceableAction(), container);
                        }
                        else
                        {
                            this.HandleChangeAction(new EditPlaceableAction(), container);
                        }
                        // The bar is reset before the reference is dropped, because it still needs
                        // the transform. Nulling selectedPlaceable then stops later frames from
                        // opening the edit action again.
                        this.Owner.Container.UpdateEditPlaceableProgressBar(this.selectedPlaceable.transform, 0f);
                        this.selectedPlaceable = null;
                    }
                    else
                    {
                        this.Owner.Container.UpdateEditPlaceableProgressBar(this.selectedPlaceable.transform, progress);
                    }
                }
            }
        }

        /// <summary>
        /// Ends any pending long press and passes a null transform with zero progress to reset the
        /// edit progress bar.
        /// </summary>
        private void ClearSelectedPlaceable()
        {
            this.selectedPlaceable = null;
            this.Owner.Container.UpdateEditPlaceableProgressBar(null, 0f);
        }

        /// <summary>
        /// Subclass hook that runs first on a click; returning true consumes the click before the
        /// selection chain and before the selection is cleared.
        /// </summary>
        public virtual bool TryHandleTouch(InputManager.InputEventInfo inputEventInfo)
        {
            return false;
        }

        /// <summary>
        /// Subclass hook for drag-begin; returning true stops the placeable clear and the camera
        /// drag push.
        /// </summary>
        public virtual bool TryHandleDragBegin(InputManager.InputEventInfo inputEventInfo)
        {
            return false;
        }

        public virtual void HandleEvent(string eventType, object eventData)
        {
            if (this.suspended)
            {
                return; // ignore events when suspended, such as while in a Building Editor
            }
            // The payload is expected to be a BaseBuilding; anything else is dropped by the
            // as-cast. When building selection is on, it first tries to collect items again. If
            // that is not taken, it opens the building as if clicked at the last input position,
            // with an empty raycast hit.
            if (eventType == "PRODUCTION_GOOD_COLLECTED")
            {
                if (Owner != null && Owner.Container != null)
                {
                    BaseBuilding building = eventData as BaseBuilding;
                    if (building != null)
                    {
                        if (handlesBuildingSelection)
                        {
                            if (!TryHandleBuildingItemCollection(building))
                            {
                                TryHandleBuildingClicked(building, InputManager.Instance.LastPosition, default(RaycastHit));
                            }
                        }
                    }
                }
            }
            else if (eventType == "SET_ACTION_HANDLE_INPUT_EVENT")
            {
                // The payload must be a boxed bool, because the unboxing cast throws
                // InvalidCastException for any other type.
                HandlesInput = (bool)eventData;
            }
        }

        /// <summary>
        /// Each event is dispatched to one branch. The mouse-wheel zoom only acts in the
        /// MouseScroll case, where the event info is passed through.
        /// </summary>
        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
        {
            if (!handlesInput)
            {
                return;
            }

            base.OnInputEvent(inputEvent, inputEventInfo);

            // Only the DragBegin branch fills this container, with the drag anchors.
            PropertyContainer container = new PropertyContainer();

            // update zoom distance if mouse wheel was used
            TryHandleWorldZoom();

            switch (inputEvent)
            {
                // A new touch drops any previous long press, then may start one on the placeable
                // under the finger.
                case InputEvents.TouchBegin:
                    ClearSelectedPlaceable();
                    TryHandlePlaceableSelection(inputEventInfo);
                    break;
                case InputEvents.TouchEnd:
                    break;
                case InputEvents.Clicked:
                    // The camera ray is built once and shared by every handler in the click chain,
                    // so they all test the same screen point.
                    Ray rayFromCamera = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position);

                    // first, try handling touch. if true, return early
                    if (TryHandleTouch(inputEventInfo))
                    {
                        break;
                    }

                    // if the user didn't click on the selected placeable then deselect
                    ClearSelectedPlaceable();
                    
                    // then, check precedence of actions
                    if (TryHandleCharacterSelection(inputEventInfo, rayFromCamera))
                    {
                        break;
                    }

                    if (TryHandleKittenSelection(inputEventInfo, rayFromCamera))
                    {
                        break;
                    }
                    
                    if (TryHandleBuildingSelection(inputEventInfo, rayFromCamera))
                    {
                        break;
                    }

                    if (TryHandleTrainStationSelection(inputEventInfo, rayFromCamera))
                    {
                        break;
                    }

                    // The result is not checked, so cell selection still runs after an
                    // interactable responds.
                    TryHandleWorldInteractables(inputEventInfo, rayFromCamera);

                    if (TryHandleCellSelection(inputEventInfo, rayFromCamera))
                    {
                        break;
                    }
                    break;
                // A drag that no subclass claims cancels the long press and, if allowed, pushes
                // DragCameraAction. Pushing keeps this action underneath for when the drag ends.
                case InputEvents.DragBegin:
                    if (TryHandleDragBegin(inputEventInfo))
                    {
                        break;
                    }
                    
                    // if the user dragged on the selected placeable then deselect
                    ClearSelectedPlaceable();
                    
                    if (handlesWorldDrag)
                    {
                        // Anchors for the drag: the screen point where it began and a zero camera
                        // anchor.
                        container.Add("inputAnchor", inputEventInfo.Position);
                        container.Add("cameraAnchor", Vector3.zero);

                        stateMachine.PushState(new DragCameraAction(inputEventInfo), container);
                    }
                    break;
                case InputEvents.MouseScroll:
                    TryHandleWorldZoom(inputEventInfo);
                    break;
            }
        }

        /// <summary>
        /// Raycasts the character layer, follows the ColliderObjectProxy to the Character, and
        /// opens CharacterTappedAction for it. It returns false at any missing link, so the chain
        /// continues.
        /// </summary>
        protected virtual bool TryHandleCharacterSelection(InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera)
        {
            if (!handlesCharacterSelection)
            {
                return false;
            }

            if (!Physics.Raycast(rayFromCamera, out RaycastHit hitInfo, float.PositiveInfinity, characterLayerMask))
            {
                return false;
            }

            ColliderObjectProxy colliderObjectProxy = hitInfo.transform.GetComponent<ColliderObjectProxy>();
            if (colliderObjectProxy == null)
            {
                return false;
            }

            Character character = colliderObjectProxy.ColliderObject.GetComponent<Character>();
            if (character == null)
            {
                return false;
            }

            // A non-primary character redirects the tap to the primary character of the same
            // building. For example, tapping a helper opens the bark for the building's main
            // character. The tap fails if that primary has no definition or no live character.
            if (!character.CharacterDef.Primary)
            {
                CharacterDef primaryCharacter = CharacterManager.GetPrimaryCharacterDefAtBuilding(character.CharacterDef.AssociatedBuildingId);
                if (primaryCharacter == null)
                {
                    return false;
                }

                character = CharacterManager.GetCharacter(primaryCharacter.Id);
                if (character == null)
                {
                    return false;
                }
            }

            // Even a valid primary character is skipped when CharacterBarkManager will not show
            // its bark, which lets the building or later handlers take the click.
            if (CharacterBarkManager.CanShowCharacterBark(character) == false)
            {
                return false;
            }

            HandleChangeAction(new CharacterTappedAction(), new PropertyContainer("character", character));

            return true;
        }

        protected virtual bool TryHandleKittenSelection(InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera)
        {
            if (!handlesKittenSelection)
            {
                return false;
            }
            if (!Physics.Raycast(rayFromCamera, out RaycastHit hitInfo, float.PositiveInfinity, kittenLayerMask))
            {
                return false;
            }
            //	 The kitten may be a child of another parent which contains the kitten component.
            Transform transform = hitInfo.transform;
            Kitten kitten = null;

            // Walks from the hit transform up through its parents to the first ancestor with a
            // Kitten component; reaching the root with none leaves kitten null.
            while (transform != null)
            {
                kitten = transform.GetComponent<Kitten>();

                if (kitten != null)
                {
                    break;
                }
                
                transform = transform.parent;
            }

            if (kitten == null)
            {
                // We tapped some non-kitten element like a grid cell so fail.
                return false;
            }

            // The kitten supplies its own action, and no property container is passed.
            HandleChangeAction(kitten.GetClickedGameAction(), null);

            return true;
        }

        /// <summary>
        /// Keeps the raycast placeable only if it has a building that is movable or is a
        /// BaseRepeatableBuilding, and otherwise discards it. The duration and timer are reset
        /// whether or not one was kept.
        /// </summary>
        protected virtual bool TryHandlePlaceableSelection(InputManager.InputEventInfo inputEventInfo)
        {
            if (!handlesPlaceableSelection)
            {
                return false;
            }
            selectedPlaceable = RaycastUtils.RaycastPlaceable(inputEventInfo.Position);
            if (selectedPlaceable != null)
            {
                // The && binds tighter than the ||, so this discards when the building is null, or
                // when it is neither movable nor repeatable.
                if (selectedPlaceable.Building == null || !selectedPlaceable.Building.Movable && !(selectedPlaceable.Building is BaseRepeatableBuilding))
                {
                    selectedPlaceable = null;
                }
            }
            this.longPressDuration = InputManager.Instance.LongPressDuration;
            this.totalTimeElapsed = 0f;

            return selectedPlaceable != null;
        }

        /// <summary>
        /// Order matters here: proxy notification, then the region lock, then broken states, then
        /// item collection, and last the general click.
        /// </summary>
        protected virtual bool TryHandleBuildingSelection(InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera)
        {
            if (!handlesBuildingSelection)
            {
                return false;
            }

            Placeable placeable = RaycastUtils.RaycastPlaceable(rayFromCamera, out RaycastHit hitInfo);
            if (placeable == null || placeable.Building == null)
            {
                return false;
            }
            
            // The EventTriggerProxy is notified before the lock and broken checks, so it fires
            // even when the click is then rejected.
            EventTriggerProxy eventProxy = placeable.GetComponent<EventTriggerProxy>();
            if (eventProxy != null)
            {
                eventProxy.OnClicked();
            }
            
            //check first if needs unlock
            if (placeable.IsInLockedRegion(out RegionDef _) && !placeable.IsInteractableInLockedRegion()) 
            {
                return false;
            }
            
            // then check broken
            if (ShouldShowBarkTech(placeable.Building))
            {
                string locId = string.Format(BARK_TECH_BUILDING_BROKEN_LOC_ID, placeable.Building.Model.BuildingDef.Id);
                ShowBarkTech(locId, placeable.CachedTransform.position, InvalidActionType.QuestLocked);
                return false;
            }

            //and last check items, or general click if doesnt need replenish
            if (TryHandleBuildingItemCollection(placeable.Building))
            {
                return true;
            }
            else if (TryHandleBuildingClicked(placeable.Building, inputEventInfo.Position, hitInfo))
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// True for the three damaged states that block normal interaction; every other state
        /// returns false.
        /// </summary>
        protected bool ShouldShowBarkTech(BaseBuilding building)
        {
            return (building.Model.BuildingState == BaseBuildingModel.BuildingStates.FloodedBroken || 
                    building.Model.BuildingState == BaseBuildingModel.BuildingStates.Broken ||
                    building.Model.BuildingState == BaseBuildingModel.BuildingStates.Dilapidated);
        }

        /// <summary>
        /// Looks up the text for locId through LocalizationUtils and shows it as a floating
        /// invalid-action message at the world position.
        /// </summary>
        protected void ShowBarkTech(string locId, Vector3 worldAnchor, InvalidActionType invalidActionType)
        {
            InvalidActionParams actionParams = new InvalidActionParams
            {
                Type = invalidActionType,
                WorldAnchor = worldAnchor,
                FloatingText = LocalizationUtils.Get(locId)
            };
                    
            WorldUI.Instance.InvalidActionManager.ShowInvalidAction(actionParams);
        }

        /// <summary>
        /// Returns true when a collection attempt was made. When collection is possible it collects
        /// and clears the memory. When it is not, only the first tap on a given building tries; the
        /// next tap on the same building returns false, so the caller opens it. Example: building A
        /// is full, so the first tap tries and records A, and the second tap on A opens its menu. A
        /// tap on B tries again and records B.
        /// </summary>
        protected bool TryHandleBuildingItemCollection(BaseBuilding building)
        {
            if (building.HasItemsToCollect())
            {

                if (building.CanCollectItems())
                {
                    LastFailedCollectionBuildingId = null;
                    building.TryCollectItems();
                    return true;
                }
                else
                {
                    //Only do this if the last failed collect does not match the current building id
                    if (LastFailedCollectionBuildingId != building.Id)
                    {
                        LastFailedCollectionBuildingId = building.Id;
                        building.TryCollectItems();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the "building" and "mouseClickPosition" properties and opens the action chosen by
        /// GetManageBuildingAction. A null action returns false; any lock bark has already been
        /// shown inside that method.
        /// </summary>
        protected bool TryHandleBuildingClicked(BaseBuilding building, Vector2 position, RaycastHit raycastHit)
        {
            PropertyContainer container = new PropertyContainer();
            container.Add("building", building);
            container.Add("mouseClickPosition",position);
            
            ManageBuildingAction action = this.GetManageBuildingAction(building);
            if (action != null)
            {
                action.SelectionRaycast = raycastHit;
                //think this prevents the frame where a building menu is already opened and a user touches again prevents the buttons from disappearing and reappearing
                if (this.stateMachine.CurrentState != null && this.stateMachine.CurrentState.StateData != null && this.stateMachine.CurrentState.GetType() == action.GetType() && (UnityEngine.Object)this.stateMachine.CurrentState.StateData.Get<BaseBuilding>("building") == (UnityEngine.Object)building)
                    return true;
                
                // BUILDING_SELECTED is sent only after the state change, with the building id as
                // payload.
                HandleChangeAction((BaseAction) action, container);
                GlobalEventDispatcher.DispatchEvent("BUILDING_SELECTED", building.Id);
                return true;
            }
            return false;
        }

        //This function exists because TrainStations build the train onto the tracks in void space.
        //Which means world hit may not trip on those locations.
        protected bool TryHandleTrainStationSelection(InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera)
        {
            // Needs building selection on and a train station building to exist.
            if (!handlesBuildingSelection || BuildingManager.TrainStationBuilding == null)
            {
                return false;
            }

            // While the station is repairing or repaired, this handler steps aside so the click
            // continues to interactables and cells.
            if(BuildingManager.TrainStationBuilding.Model.BuildingState == BaseBuildingModel.BuildingStates.Repairing ||
               BuildingManager.TrainStationBuilding.Model.BuildingState == BaseBuildingModel.BuildingStates.Repaired)
            {
                return false;
            }

            if (!RaycastUtils.TryRaycastLayer(1 << LayerMask.NameToLayer("TrainStation"), rayFromCamera, out RaycastHit hitInfo))
            {
                return false;
            }

            // The station's primary character gates interaction; without one the click is not
            // handled.
            Character primaryCharacter = CharacterManager.GetPrimaryCharacterAtBuilding(BuildingManager.TrainStationBuilding.Model.BuildingDefId);

            if (primaryCharacter == null)
            {
                return false;
            }

            string locId;
            
            // A damaged station or an attendant not in its idle state shows the broken-building
            // bark at the hit point. Both cases use the same text key.
            if (ShouldShowBarkTech(BuildingManager.TrainStationBuilding) || 
                primaryCharacter.CharacterModel.CharacterState != PrimaryParkAttendantCharacterModel.PARKATTENDANT_STATE_IDLE)
            {
                locId = string.Format(BARK_TECH_BUILDING_BROKEN_LOC_ID, BuildingManager.TrainStationBuilding.Model.BuildingDef.Id);
                ShowBarkTech(locId, hitInfo.point, InvalidActionType.QuestLocked);
                return false;
            }
            
            // A hit on a track barrier only shows the unlock-level message for that track's train,
            // filled through {LEVEL}, and returns false.
            TrainTrackBarrier barrier = hitInfo.transform.GetComponent<TrainTrackBarrier>();
            if (barrier != null)
            {
                TrainDef newTrainDef = UntimedOrdersManager.GetTrainDef(barrier.ParentProxy.TrainTrack.TrainId);

                if (newTrainDef == null)
                {
                    return false;
                }
                
                InvalidActionParams actionParams = new InvalidActionParams
                {
                    Type = InvalidActionType.LevelLocked,
                    WorldAnchor = barrier.transform.position,
                    FloatingText = LocalizationUtils.Get(BARK_TECH_BUILDING_LEVEL_LOCKED_LOC_ID, new Dictionary<string, string>
                    {
                        {"{LEVEL}", newTrainDef.UnlockLevel.ToString()}
                    })
                };
                    
                WorldUI.Instance.InvalidActionManager.ShowInvalidAction(actionParams);

                return false;
            }

            WorldTrainCar trainCar = hitInfo.transform.GetComponent<WorldTrainCar>();
            if (trainCar != null)
            {
                // A directly hit car is ignored if it has no model, or if its train is in the
                // reward state and that car's reward is already collected.
                if (trainCar.TrainCarModel == null)
                {
                    return false;
                }

                if (trainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REWARD && trainCar.TrainCarModel.RewardCollected)
                {
                    return false;
                }
            }
            else
            {
                WorldTrainEngine engine = null;
                // An engine is found through the ColliderObjectProxy on the hit's root. For a
                // train in the request state, the first car that is not yet filled becomes the
                // target.
                ColliderObjectProxy colliderObjectProxy = hitInfo.transform.root.GetComponent<ColliderObjectProxy>();
                if (colliderObjectProxy != null)
                {
                    engine = colliderObjectProxy.ColliderObject.GetComponent<WorldTrainEngine>();
                }

                if (engine != null)
                {
                    if (engine.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REQUEST)
                    {
                        foreach (WorldTrainCar car in engine.ParentTrain.TrainCars)
                        {
                            if (car.TrainCarModel.Filled == false)
                            {
                                trainCar = car;
                                break;
                            }
                        }
                    }
                }
            }
        
            // With a target car, the station management action opens with the building, the car
            // and any completed social help entry for that car's order index.
            if (trainCar != null)
            {
                SocialHelpManager.SocialHelpRequestEntry completedHelpEntry  =  SocialHelpManager.GetUsersCompletedRequestEntry("untimed-order", trainCar.ParentTrain.TrainModel.Id , trainCar.TrainCarModel.IndexOrderInParentTrain);
                HandleChangeAction(new ManageTrainStationBuildingAction(), new PropertyContainer("building", BuildingManager.TrainStationBuilding, "trainCar", trainCar,"completedHelpEntry",completedHelpEntry));
				GlobalEventDispatcher.DispatchEvent("BUILDING_SELECTED", BuildingManager.TrainStationBuilding.Id);
            }

            // Any hit that got past the checks above consumes the click, even when no car was
            // picked and no action opened.
            return true;
        }

        /// <summary>
        /// Returns the correct "ManageBuildingAction" for the given building
        /// </summary>
        /// <param name="building"></param>
        /// <returns></returns>
        public virtual ManageBuildingAction GetManageBuildingAction(BaseBuilding building)
        {
            //check all the different things that specific buildings do
            ManageBuildingAction action = null;
            // Building state is checked first, in this order: dirty, constructed, constructing,
            // repairing, repaired. Only for other states do the lock checks run, and each lock
            // branch shows a bark and leaves the action null.
            if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Dirty)
            {
                action = new ManageBuildingCleaningAction();
            }
            else if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructed)
            {
                action = new RevealConstructedOrUpgradedBuildingAction();
            }
            else if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructing)
            {
                action = new ManageConstructingBuildingAction();
            }
            else if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Repairing)
            {
                action = new ManageRepairingBuildingAction();
            }
            else if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Repaired)
            {
                action = new ManageRepairedBuildingAction();
            }
            else if (building.Model.BuildingDef.RequiredCharacters.Any(id => CharacterManager.GetCharacter(id) == null))
            {
                var locId = string.Format(BARK_TECH_BUILDING_MISSING_CHARACTER_LOC_ID, 
                    building.Model.BuildingDef.Id);
                ShowBarkTech(locId, ((Component)building).transform.position, InvalidActionType.MissingCharacters);
            }
            else if (!PlayerModel.SkipQuests && building.IsQuestLocked)
            {
                var locId = string.Format(BARK_TECH_BUILDING_QUEST_LOCKED_LOC_ID, 
                    building.Model.BuildingDef.Id);
                ShowBarkTech(locId, ((Component)building).transform.position, InvalidActionType.QuestLocked);
            }
            else if (building.IsLevelLocked)
            {
                var locId = BARK_TECH_BUILDING_LEVEL_LOCKED_LOC_ID;
                var msg = LocalizationUtils.Get(locId,
                    new Dictionary<string, string>
                    {
                        {
                            "{LEVEL}",building.Model.BuildingDef.RequiredLevel.ToString()
                        }
                    });
                ShowBarkTech(msg, ((Component)building).transform.position, InvalidActionType.LevelLocked);
            }
            else
            {
                // Buildings that pass every check get the action registered for their building
                // type.
                action = BuildingManager.CreateBuildingActionFromTypeId(building.BuildingType);
            }

            return action;
        }
        
        /// <summary>
        /// Raycasts the interactable layers, including trigger colliders, and calls Interact on
        /// every receiver component on the hit transform. It returns true if at least one was
        /// found.
        /// </summary>
        protected virtual bool TryHandleWorldInteractables(InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera)
        {
            if (!handlesWorldInteractables) {
                return false;
            }

            var handled = false;
            // The mask is rebuilt on each call from the receiver's list of layer names.
            int worldInteractableLayerMask = LayerMask.GetMask(Kitty.GameStates.World.WorldInteractable.WorldInteractableTouchReceiver.WORLD_INTERACTABLE_LAYERS);
            RaycastHit hit;
            if (Physics.Raycast(rayFromCamera, out hit, float.PositiveInfinity, worldInteractableLayerMask, QueryTriggerInteraction.Collide))
            {
                foreach (Kitty.GameStates.World.WorldInteractable.WorldInteractableTouchReceiver i in hit.transform.GetComponents<Kitty.GameStates.World.WorldInteractable.WorldInteractableTouchReceiver>())
                {
                    i.Interact(hit);
                    handled = true;
                }
            }

            return handled;
        }

        
        /// <summary>
        /// This method checks if we tapped on something within the world
        /// (Grid it self or other buildings) by raycasting and trying to
        /// find the cell that we tapped on.
        /// </summary>
        /// <param name="inputEventInfo"></param>
        /// <param name="rayFromCamera"></param>
        /// <returns></returns>
        protected virtual bool TryHandleCellSelection(InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera)
        {
            // Raycasts the grid layer, including triggers. A locked-region proxy takes priority
            // and opens UnlockRegionAction with the region id. Otherwise it returns false when the
            // hit has no Grid or no Cell at the hit point.
            if (!handlesCellSelection)
            {
                return false;
            }

            if (Physics.Raycast(rayFromCamera, out RaycastHit hitInfo, float.PositiveInfinity, gridLayerMask, QueryTriggerInteraction.Collide))
            {
                Transform transform = hitInfo.transform;
                
                if (transform == null)
                {
                    return false;
                }
                
                LockedStateObjectTouchProxy lockedStateObjectTouchProxy = transform.GetComponent<LockedStateObjectTouchProxy>();
                if (lockedStateObjectTouchProxy != null && lockedStateObjectTouchProxy.Parent != null)
                {
                    var regionid = RegionManager.GetRegionFromLockedStateObject(lockedStateObjectTouchProxy.Parent);
                    if (!string.IsNullOrEmpty(regionid))
                    {
                        PropertyContainer rint = new PropertyContainer();
                        rint.Add("regionid", regionid);
                        HandleChangeAction(new UnlockRegionAction(), rint);
                        return true;
                    }
                }
                
                Grid grid = transform.GetComponent<Grid>();
                if (grid == null)
                {
                    return false;
                }
                
                Cell cell = grid.GetCellAtWorldPosition(hitInfo.point) as Cell;
                if (cell == null)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Handle the change action calls, more generically so it can be overridden as needed per State
        /// Useful for when you always need information about the firstState that was pushed.
        /// </summary>
        /// <param name="action"> The action to call </param>
        /// <param name="properties"> The properties to supply </param>
        protected virtual void HandleChangeAction(BaseAction action, PropertyContainer properties)
        {
            // If we are an IdleAction we want to push instead of overriding that
            // this allows us to preserve the IdleAction border color while still having the selected building's action
            // the additional color checks were too complicated to put into here and we should be shifting to an event based
            // system rather than states in the states

            if (stateMachine.CurrentState is IdleAction)
            {
                stateMachine.PushState(action, properties);
            }
            else
            {
                stateMachine.ChangeState(action, properties, false);
            }
        }

        /// <summary>
        /// Checks if mouse wheel was used and zooms the camera in/out appropriately
        /// </summary>
        protected virtual void TryHandleWorldZoom(InputManager.InputEventInfo inputEventInfo = null)
        {
            // Zoom happens only with event info, that is, from the MouseScroll case.
            if (!handlesWorldZoom)
            {
                return;
            }

            if (inputEventInfo != null)
            {
                ClearSelectedPlaceable();
                // Example: at distance 10 with a scroll Delta.x of -0.2, the target is 10 + (-0.2
                // × 5) = 9, tweened over 0.15 s. Any pending long press is cleared first.
                WorldCamera.ActiveInstance.SetCameraDistance(WorldCamera.ActiveInstance.Distance + inputEventInfo.Delta.x * MOUSE_WHEEL_ZOOM_SPEED, MOUSE_WHEEL_TWEEN_DUR, true);
            }
        }

        /// <summary>
        /// Handles state machine events after the base class; "use_debug_camera_event" pushes the
        /// debug camera over this action.
        /// </summary>
        public override void OnStateMachineEvent(string e, PropertyContainer propertyContainer)
        {
            base.OnStateMachineEvent(e, propertyContainer);

            switch (e)
            {
                case "use_debug_camera_event":
                    UseDebugCamera();
                break;
            }
        }

        private void UseDebugCamera()
        {
            var debugCameraAction = new DebugCameraAction();

            stateMachine.PushState(debugCameraAction, null);
        }

        /// <summary>
        /// Undoes the OnEnter subscriptions and hides the edit progress bar so it cannot outlive
        /// the action.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            GlobalEventDispatcher.Unsubscribe("PRODUCTION_GOOD_COLLECTED", this);
            GlobalEventDispatcher.Unsubscribe("SET_ACTION_HANDLE_INPUT_EVENT", this);

            Owner.Container.UpdateEditPlaceableProgressBar(null, 0f);
        }

        /// <summary>
        /// Suspend resets the timer and hides the bar but keeps selectedPlaceable. If it is still
        /// set after Resume, the long press restarts from zero.
        /// </summary>
        public override void Suspend()
        {
            base.Suspend();

            this.totalTimeElapsed = 0f;

            Owner.Container.UpdateEditPlaceableProgressBar(null, 0f);
        }

        public override void Resume()
        {
            base.Resume();
        }

        /// <summary>
        /// Also changed by SET_ACTION_HANDLE_INPUT_EVENT through HandleEvent, which ignores that
        /// event while suspended.
        /// </summary>
        public bool HandlesInput
        {
            get { return handlesInput; }
            set { handlesInput = value; }
        }

        public bool HandlesWorldDrag
        {
            get { return handlesWorldDrag; }
            set { handlesWorldDrag = value; }
        }

        public bool HandlesWorldZoom
        {
            get { return handlesWorldZoom; }
            set { handlesWorldZoom = value; }
        }

        public bool HandlesPlaceableSelection
        {
            get { return handlesPlaceableSelection; }
            set { handlesPlaceableSelection = value; }
        }

        public bool HandlesBuildingSelection
        {
            get { return handlesBuildingSelection; }
            set { handlesBuildingSelection = value; }
        }

        public bool HandlesCellSelection
        {
            get { return handlesCellSelection; }
            set { handlesCellSelection = value; }
        }
    }
}
