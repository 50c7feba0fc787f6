/*
 * Runs the player's session at the timed-orders building: it picks a crate, hides the HUD, moves
 * the camera, and either applies a friend's completed help to that crate or opens a loading panel
 * for filling it. OnEnter chooses the crate through TryGetSelectableCrate. After that, clicks, the
 * panel's arrow buttons, and the building's crate-created event all change selectedCrate, and each
 * change is followed by TargetSelectedCrate and InitializeLoadingPanel. A crate can be filled by
 * the panel or by acknowledged help. When that fill completes its order set, the lockbox reward is
 * shown, and the whole timed order is completed once it is filled too. Event subscriptions made at
 * the end of OnEnter are removed in OnExit, and both Complete and OnExit cancel pending delayed
 * calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Kitty.Audio;
using Kitty.DataModel;
using Kitty.Config;
using Kitty.Managers;
using Kitty.Social;
using Kitty.Tracking;
using Kitty.Utils;
using Kitty.GameStates.Visit;
using Kitty.Social.Contacts;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World.Doobers;
using gs.data;

namespace Kitty.GameStates.World.Actions
{
	public class ManageTimedOrdersBuildingAction : ManageBuildingAction
	{
		const string LOCKBOX_REWARD_PREFIX = "lockbox";

		NewOrderSystemLoadingPanel loadingPanel;

		/// <summary>
		/// Camera offset and zoom used only when OnEnter has no crate to focus on.
		/// </summary>
		Vector3 buildingCenterCameraOffset = new Vector3(-3f, 2f);
		float buildingCenterCameraZoom = 0.3f;

		WorldTimedOrderCrate selectedCrate;
		/// <summary>
		/// Seconds to wait after the building reports new crates before the first fillable one is
		/// selected.
		/// </summary>
		float selectFirstCreatedCrateDelay = 0.5f;
		/// <summary>
		/// Tween length for crate camera moves; reset to the camera default in OnEnter and
		/// OnNextCarTargeted, and replaced by the panel's own move duration during the automatic
		/// advance after a fill.
		/// </summary>
		float crateTargetCameraDuration;

		/// <summary>
		/// Added to the crate position for the camera target; loadingPanelOffset is the panel's
		/// world-space follow offset.
		/// </summary>
		Vector3 loadingPanelCameraOffset = new Vector3(-2.23f, 2.55f, 0f);
		Vector3 loadingPanelOffset = new Vector3(0f, 0f, 0f);
		float loadingPanelCameraZoom = 0.4f;
		AutoFollowPositionUI loadingPanelAutoFollow;

		/// <summary>
		/// Kept so OnOrderSetRewardGranted can broadcast the order set once the lockbox reveal
		/// finishes.
		/// </summary>
		TimedOrdersOrderSetModel currentFilledOrderSetModel = null;

		/// <summary>
		/// Completed help request for the selected crate; while it is non-null,
		/// OnCrateFillAnimationComplete spawns no reward doobers.
		/// </summary>
		SocialHelpManager.SocialHelpRequestEntry completedHelpEntry = null;

		public ManageTimedOrdersBuildingAction()
		{
		}

		/// <summary>
		/// Casts the base building field with as, so it yields null for any other building type;
		/// the methods below reach the building through BuildingManager.TimedOrdersBuilding
		/// instead.
		/// </summary>
		public TimedOrdersBuilding Building
		{
			get
			{
				return building as TimedOrdersBuilding;
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// When the timed order is not ACTIVE this still succeeds, possibly with no crate
			// selected; the action only ends at once when an active order has no fillable crate.
			if(!TryGetSelectableCrate())
			{
				Complete();
				return;
			}
			
			Owner.Container.HideHud(true, true, true);

			Owner.Container.ShowTimedOrdersWorldMenu(Complete);

			crateTargetCameraDuration = WorldCamera.ActiveInstance.DefaultTweenDuration;

			if(selectedCrate != null)
			{
				// Help requests are keyed by the "timed-order" type, the order set id and the
				// cargo id, the same keys the loading panel receives.
				completedHelpEntry = SocialHelpManager.GetUsersCompletedRequestEntry("timed-order", selectedCrate.TimedOrderCargoModel.OrderSetModel.Id, selectedCrate.TimedOrderCargoModel.Id);

				if(completedHelpEntry != null)
				{
					AcknowledgeCargoOrderHelp();
					// Returning here skips the event subscriptions below.
					return;
				}
				else
				{
					InitializeLoadingPanel();
					TargetSelectedCrate(true);
				}
			}
			else
			{
				WorldCamera.ActiveInstance.FocusOnTarget(BuildingManager.TimedOrdersBuilding.CachedTransform.position + buildingCenterCameraOffset, buildingCenterCameraZoom);
			}

			// Subscribed here and removed in OnExit.
			TimedOrdersManager.Instance.TimedOrdersModifiedEvent += OnTimedOrderModified;

			BuildingManager.TimedOrdersBuilding.TimedOrderCratesCreatedEvent += OnWorldCratesCreated;
		}

		public override void Complete()
		{
			base.Complete();
			
			// Stops a pending crate selection or auto-advance from firing after the action has
			// ended.
			DelayedCallController.CancelCall(DelayedSelectCrate); 
			DelayedCallController.CancelCall(OnTargetNextCarDelayReached);
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.HideTimedOrdersWorldMenu(false);
			Owner.Container.ShowHud();
			
			DelayedCallController.CancelCall(DelayedSelectCrate); 
			DelayedCallController.CancelCall(OnTargetNextCarDelayReached);
			
			DestroyLoadingPanel();

			TimedOrdersManager.Instance.TimedOrdersModifiedEvent -= OnTimedOrderModified;

			BuildingManager.TimedOrdersBuilding.TimedOrderCratesCreatedEvent -= OnWorldCratesCreated;
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			if(!handlesInput)
			{
				return;
			}

			bool handled = false;

			if (inputEvent == InputEvents.Clicked)
			{
				RaycastHit hit;
				// A click that misses the building layer ends the action, and so does a hit whose
				// transform chain holds no crate.
				if (RaycastUtils.TryRaycastLayer(1 << LayerMask.NameToLayer("TimedOrdersBuilding"), inputEventInfo.Position, out hit))
				{
					selectedCrate = GetCrateFromTransform(hit.transform);
					if(selectedCrate == null)
					{
						Complete();
						return;
					}

					completedHelpEntry = SocialHelpManager.GetUsersCompletedRequestEntry("timed-order", selectedCrate.TimedOrderCargoModel.OrderSetModel.Id, selectedCrate.TimedOrderCargoModel.Id);

					// For filled crates, handled stays false, so the base class gets the click.
					if(!selectedCrate.TimedOrderCargoModel.Filled)
					{
						if(completedHelpEntry != null)
						{
							AcknowledgeCargoOrderHelp();
							return;
						}
						else
						{
							TargetSelectedCrate(true);
							InitializeLoadingPanel();
							handled = true;
						}
					}
				}
				else
				{
					Complete();
					return;
				}
			}
			
			if(!handled)
			{
				base.OnInputEvent(inputEvent, inputEventInfo);
			}
		}

		/// <summary>
		/// Applies a friend's completed help to selectedCrate, which means selectedCrate and
		/// completedHelpEntry must both be set. It marks the cargo filled, plays the helped fill
		/// sequence, removes the sparkles and the panel, records the helper id and deletes the
		/// request. It then shows the helper's name as floating text when contact info is present.
		/// The reward path below matches OnCrateFilled.
		/// </summary>
		private void AcknowledgeCargoOrderHelp()
		{
			selectedCrate.TimedOrderCargoModel.Filled = true;
			selectedCrate.FillAnimationCompleteEvent += OnCrateFillAnimationComplete;
			selectedCrate.PlayHelpedFillSequence();
			selectedCrate.DestroyHelpReadyParticleSystem();

			DestroyLoadingPanel();

			selectedCrate.TimedOrderCargoModel.HelperUserId = completedHelpEntry.HelperUserId;

			SocialHelpManager.DeleteRequest(completedHelpEntry.RequestId, true);

			ActionTracker.Track("timedordercratesfilled", 1, true);

			if(selectedCrate.HelperContact != null && selectedCrate.HelperContact.Info != null)
			{
				string playerName = ContactsManager.ConstructPlayerName(selectedCrate.HelperContact);
				InvalidActionParams invalidActionParams = new InvalidActionParams(){
					Type = InvalidActionType.SocialHelpAcknowledged,
					WorldAnchor = selectedCrate.transform.position,
					FloatingText = LocalizationUtils.Get("social-help-got-helped-order-fill", new Dictionary<string, string>{ { "{PLAYER_NAME}", playerName} })
				};
				WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidActionParams);
			}

			// If we've just filled the progress item, then it's time to consider the overall Order filled.
			if(selectedCrate.TimedOrderCargoModel.OrderSetModel.Filled)
			{
				currentFilledOrderSetModel = selectedCrate.TimedOrderCargoModel.OrderSetModel;

				TimedOrdersManager.Instance.OrderSetFilled(currentFilledOrderSetModel);

				GrantReward(selectedCrate);

				// If the overall Order is filled, too, then the overall Order has been filled.
				if (TimedOrdersManager.Instance.TimedOrdersModel.Filled)
				{
					TimedOrdersManager.Instance.CompleteTimedOrder();
				}

				ActionTracker.Track("timed-order-filled", 1, true);
			}
		}

		/// <summary>
		/// Returns true without choosing a crate when the timed order is not ACTIVE. Otherwise it
		/// raycasts from the last input position and drops a filled crate that has no helper
		/// contact. If no crate remains it falls back to the first fillable crate, and it returns
		/// false only when there is none.
		/// </summary>
		private bool TryGetSelectableCrate()
		{
			if(TimedOrdersManager.Instance.TimedOrdersModel.TimedOrderState != TimedOrdersModel.TimedOrderStates.ACTIVE)
			{
				return true;
			}

			var ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(InputManager.Instance.LastPosition);
			RaycastHit hit;
			if (RaycastUtils.TryRaycastLayer(1 << LayerMask.NameToLayer("TimedOrdersBuilding"), ray, out hit))
			{
				selectedCrate = GetCrateFromTransform(hit.transform);
				if(selectedCrate != null && selectedCrate.HelperContact == null && selectedCrate.TimedOrderCargoModel.Filled)
				{
					// If you click filled crate but didn't acknowledge help yet, treat it as if you didn't click it
					selectedCrate = null;
				}
			}
			if(selectedCrate == null)
			{
				selectedCrate = BuildingManager.TimedOrdersBuilding.GetFirstFillableCrate();
				if(selectedCrate == null)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Walks the building's crate list in searchDirection with wraparound and returns the first
		/// unfilled crate. Example with 4 crates, selected at index 0 and direction -1: it visits
		/// 3, 2, 1, then returns null on reaching index 0 again. Going forward from index 3, 4 % 4
		/// wraps to 0.
		/// </summary>
		private WorldTimedOrderCrate GetNextSelectableCrate(int searchDirection)
		{
			if(selectedCrate == null)
			{
				return null;
			}

			var crates = BuildingManager.TimedOrdersBuilding.GetAllCrates();

			int index = crates.IndexOf(selectedCrate);
			while(true)
			{
				index += searchDirection;
				if(index < 0)
				{
					index = crates.Count - 1;
				}
				else
				{
					index %= crates.Count;
				}

				if(crates[index] == selectedCrate)
				{
					return null;
				}

				if(!crates[index].TimedOrderCargoModel.Filled)
				{
					return crates[index];
				}
			}
		}

		private void TargetSelectedCrate(bool moveCamera)
		{
			if(selectedCrate == null)
			{
				return;
			}

			// Uses crateTargetCameraDuration, so during the automatic advance the move matches the
			// panel's timing.
			if(moveCamera)
			{
				WorldCamera.ActiveInstance.FocusOnTarget(selectedCrate.transform.position + loadingPanelCameraOffset, loadingPanelCameraZoom, crateTargetCameraDuration);
			}
		}

		/// <summary>
		/// The panel is built once, parented under WorldUI and given a follow component. Every call
		/// re-points the follow target and re-inits the panel with the current crate's model,
		/// callbacks and help keys.
		/// </summary>
		private void InitializeLoadingPanel()
		{
			if(selectedCrate == null)
			{
				return;
			}

			if(loadingPanel == null)
			{
				loadingPanel = AssetManager.Instance.Instantiate<GameObject>(NewOrderSystemLoadingPanel.ASSET_ID).GetComponent<NewOrderSystemLoadingPanel>();
				loadingPanel.CachedTransform.SetParent(WorldUI.Instance.transform, false);
				loadingPanelAutoFollow = loadingPanel.gameObject.AddMissingComponent<AutoFollowPositionUI>();
				loadingPanelAutoFollow.WorldSpaceFollowOffset = loadingPanelOffset;
			}
			loadingPanelAutoFollow.FollowTarget = selectedCrate.GetTooltipTarget();

			loadingPanel.Init(new NewOrderSystemLoadingPanel.OrderRequirements()
			                     {
									LoadTarget = selectedCrate.gameObject,
			                        OrderModel = selectedCrate.TimedOrderCargoModel,
									OrderFilledCallback = OnCrateFilled,
									OrderHelpRequestedCallback = OnCrateHelpRequested,
									VisitClickedCallback = OnVisitButtonClicked,
									LeftArrowClickedCallback = OnSelectPreviousCrate,
									RightArrowClickedCallback = OnSelectNextCrate,
									SocialHelpShowDisabledHelpButton = !selectedCrate.TimedOrderCargoModel.OrderSetModel.CanRequestHelp,
									DefaultUIState = GetDefaultLoadingPanelUIState(),
									SocialHelpType = "timed-order",
									SocialHelpMajorEntry = selectedCrate.TimedOrderCargoModel.OrderSetModel.Id,
									SocialHelpMinorEntry = selectedCrate.TimedOrderCargoModel.Id,
									HelperContact = selectedCrate.HelperContact,
									FillTokenItemId = GlobalsManager.Get<string>("ft-balloons-item-id"),
									CanBeFilledByToken = GlobalsManager.Opt<bool>("ft-system-enabled", false) && InventoryManager.InventoryItemCount(GlobalsManager.Get<string>("ft-balloons-item-id")) > 0
								 });
			loadingPanel.EnableRefreshButton(false);
		}

		/// <summary>
		/// Token availability takes precedence: with a token and a pending help request the result
		/// is the first state, and with a token alone the second. A pending request without a token
		/// gives the third state, and neither gives the fourth. The token test matches
		/// CanBeFilledByToken in InitializeLoadingPanel.
		/// </summary>
		private string GetDefaultLoadingPanelUIState()
		{
			bool inSocialHelpState = SocialHelpManager.UserHasRequestPending("timed-order", selectedCrate.TimedOrderCargoModel.OrderSetModel.Id, selectedCrate.TimedOrderCargoModel.Id);
			if(GlobalsManager.Opt<bool>("ft-system-enabled", false) && InventoryManager.InventoryItemCount(GlobalsManager.Get<string>("ft-balloons-item-id")) > 0)
			{
				if(inSocialHelpState)
				{
					return "FillTokenAvailableNoHelpNoRefreshNoArrows";
				}
				return "FillTokenAvailableNoRefreshNoArrows";
			}
			else if(inSocialHelpState)
			{
				return "OnTopNoArrowsNoTrash";
			}
			return "OnTopNoArrowsNoTrashTall";
		}

		/// <summary>
		/// Nulling the field makes the next InitializeLoadingPanel build a fresh panel.
		/// </summary>
		private void DestroyLoadingPanel()
		{
			if(loadingPanel != null)
			{
				loadingPanel.Dispose();
				GameObject.Destroy(loadingPanel.gameObject);
				loadingPanel = null;
			}
		}

		/// <summary>
		/// Panel callback for a completed fill. The reward contexts are parked on the crate so
		/// OnCrateFillAnimationComplete can turn them into doobers when the fill animation ends.
		/// </summary>
		private void OnCrateFilled(GameObject crateGO, List<IDeltaContext> rewardContextsToApply, bool fillTokenUsed)
		{
			WorldTimedOrderCrate crate = crateGO.GetComponent<WorldTimedOrderCrate>();

			crate.TimedOrderCargoModel.Filled = true;
			crate.TimedOrderCargoModel.FilledByToken = fillTokenUsed;

			crate.RewardContextsToApply = rewardContextsToApply;
			crate.FillAnimationCompleteEvent += OnCrateFillAnimationComplete;
			crate.PlayFillSequence();

			ActionTracker.Track("timedordercratesfilled", 1, true);

			// If we've just filled the last progress item, then it's time to consider the overall Order filled.
			if(crate.TimedOrderCargoModel.OrderSetModel.Filled)
			{
				// Store the filled Order so we can pass to reward reveal when it happens.
				currentFilledOrderSetModel = crate.TimedOrderCargoModel.OrderSetModel;

				TimedOrdersManager.Instance.OrderSetFilled(currentFilledOrderSetModel);

				GrantReward(crate);

				// When the set is finished, the panel is removed and any pending help request for
				// the selected crate is deleted, since help is no longer needed.
				DestroyLoadingPanel();

				string orderId = selectedCrate.TimedOrderCargoModel.OrderSetModel.Id;
				string cargoId = selectedCrate.TimedOrderCargoModel.Id;
				SocialHelpManager.SocialHelpRequestEntry entry = SocialHelpManager.GetUsersPendingRequestEntry("timed-order", orderId, cargoId);
				if(entry != null)
				{
					SocialHelpManager.DeleteRequest(entry.RequestId, false);
				}

				// If the overall Order is filled, too, then the overall Order has been filled.
				if (TimedOrdersManager.Instance.TimedOrdersModel.Filled)
				{
					TimedOrdersManager.Instance.CompleteTimedOrder();
				}

				ActionTracker.Track("timed-order-filled", 1, true);
			}
			else
			{
				// After this crate is filled, the next order on the loading panel is targeted automatically after some delay
				loadingPanel.gameObject.SetActive(false);
				// The panel stays hidden while OnTargetNextCarDelayReached moves to the next
				// crate, and OnNextCarTargeted shows it again.
				DelayedCallController.DelayCall(loadingPanel.TargetNextOrderDelay, OnTargetNextCarDelayReached);
			}
		}

		private void OnCrateHelpRequested()
		{
			// The crate refreshes the user's active help requests before the panel is removed.
			selectedCrate.OrderHelpedRequested();
			DestroyLoadingPanel();
		}

		private void OnVisitButtonClicked(string userId)
		{
			// Asks the container to visit the helper's "default" world, then ends this action.
			Owner.Container.DispatchEvent("OnVisitWorld", new PropertyContainer( "worldName", "default", "userId", userId ));
			Complete();
		}

		/// <summary>
		/// Borrows the panel's move duration for this one camera move, then waits the same time
		/// before showing the panel again.
		/// </summary>
		private void OnTargetNextCarDelayReached()
		{
			if(loadingPanel != null)
			{
				crateTargetCameraDuration = loadingPanel.TargetNextOrderCameraMoveDuration;
			}

			SelectNextCrate(1);
			DelayedCallController.DelayCall(crateTargetCameraDuration, OnNextCarTargeted);
		}

		private void OnNextCarTargeted()
		{
			crateTargetCameraDuration = WorldCamera.ActiveInstance.DefaultTweenDuration;
			if(loadingPanel != null)
			{
				loadingPanel.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// The game object argument is ignored; stepping always starts from selectedCrate.
		/// </summary>
		private void OnSelectPreviousCrate(GameObject trainCarGO)
		{
			SelectNextCrate(-1);
		}

		private void OnSelectNextCrate(GameObject trainCarGO)
		{
			SelectNextCrate(1);
		}

		private void SelectNextCrate(int searchDirection)
		{
			var nextCrate = GetNextSelectableCrate(searchDirection);
			if(nextCrate == null)
			{
				return;
			}
			selectedCrate = nextCrate;
			TargetSelectedCrate(true);
			InitializeLoadingPanel();
		}

		/// <summary>
		/// Unsubscribes first, since a handler is added on every fill. XP and soft-currency
		/// contexts become doobers that start near the crate's UI position, with DeltaValue cast to
		/// int. Other context types are skipped, and the list is cleared so the same rewards cannot
		/// be spawned twice.
		/// </summary>
		private void OnCrateFillAnimationComplete(WorldTimedOrderCrate crate)
		{
			crate.FillAnimationCompleteEvent -= OnCrateFillAnimationComplete;
			Vector3 originUIPos = DooberManager.WorldSpaceToUISpace(crate.transform.position);

			if(completedHelpEntry == null && crate.RewardContextsToApply != null)
			{
				// Create reward doobers
				foreach(IDeltaContext context in crate.RewardContextsToApply)
				{
					if(context is XpDeltaContext)
					{
						DooberManager.Instance.AddXPDoober(new DooberParams()
						                                   {
							Context = context,
							Data = Data.Obj("itemquantity", (int) context.DeltaValue),
							Icon = "xp-icon",
							StartPosUIWorldSpace = DooberManager.RandomizeUIStartPoint(originUIPos)
						});
					}
					else if(context is CurrencyDeltaContext)
					{
						DooberManager.Instance.AddSoftCurrencyDoober(new DooberParams()
						                                             {
							Context = context,
							Data = Data.Obj("itemquantity", (int) context.DeltaValue),
							Icon = "soft-currency-icon",
							StartPosUIWorldSpace = DooberManager.RandomizeUIStartPoint(originUIPos)
						});
					}
				}

				crate.RewardContextsToApply.Clear();
			}
		}

		private void OnTimedOrderModified()
		{
			var model = TimedOrdersManager.Instance.TimedOrdersModel;
			// Only the COOLDOWN state is handled, by removing the panel.
			if(model.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
			{
				DestroyLoadingPanel();
				return;
			}
		}

		/// <summary>
		/// Raycast hits may land on a child mesh, so this climbs parents until it finds a
		/// WorldTimedOrderCrate; it returns null if no ancestor has one.
		/// </summary>
		private WorldTimedOrderCrate GetCrateFromTransform(Transform transform)
		{
			WorldTimedOrderCrate crate = null;
			Transform t = transform;
			while (t != null)
			{
				crate = t.GetComponent<WorldTimedOrderCrate>();
				if (crate != null)
				{
					return crate;
				}
				t = t.parent;
			}
			return null;
		}

		private void OnWorldCratesCreated()
		{
			DelayedCallController.DelayCall(selectFirstCreatedCrateDelay, DelayedSelectCrate);
		}

		private void DelayedSelectCrate()
		{
			// If no crate is fillable, the two calls below do nothing because both check for null.
			selectedCrate = BuildingManager.TimedOrdersBuilding.GetFirstFillableCrate();
			TargetSelectedCrate(true); 
			InitializeLoadingPanel();
		}

		/// <summary>
		/// Opens the lockbox reveal for the order set's reward id and flags the building as playing
		/// its collection animation.
		/// </summary>
		private void GrantReward(WorldTimedOrderCrate crate)
		{
			TimedOrdersOrderSetModel Order = crate.TimedOrderCargoModel.OrderSetModel;
			WorldUI.Instance.ShowLockboxRevealMenu(Order.RewardId, OnOrderSetRewardGranted, 
				"timedorderbuilding", "Tier completion", crate.TimedOrderCargoModel.GetTrackingSource());
			BuildingManager.TimedOrdersBuilding.PlayingCollectionAnimation = true;
		}

		private void OnOrderSetRewardGranted()
		{
    		GlobalEventDispatcher.DispatchEvent("TIMED_ORDER_REWARD_GRANTED", currentFilledOrderSetModel);
    		WorldUI.Instance.HideLockboxRevealMenu();
		}
		
	}
}
