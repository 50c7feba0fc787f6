/*
 * Drives the train station interaction: choosing a train car, showing a loading panel for its
 * order, and reacting to fills, help, trashing, refreshing and reward collection. OnEnter reads a
 * car and an optional completed help entry from state data. It then either finishes at once
 * (jiggling a crate, collecting a reward or acknowledging help) or subscribes to station arrivals,
 * focuses the camera, builds the panel and caches every car for arrow navigation. Panel callbacks
 * come back into this class. Each fill raises the train's in-progress animation counter, and the
 * last finished animation of a filled train sends it off. OnExit destroys the panel, deselects the
 * car and unsubscribes from the trains.
 */
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Tracking;
using Kitty.Utils;
using Kitty.Social.Contacts;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Kitty.GameStates.World.Actions
{
	public class ManageTrainStationBuildingAction : ManageBuildingAction
	{
		/// <summary>
		/// Backing field for SelectedTrainCar. Assigning through the property deselects and unhooks
		/// the previous car first, while CleanupSelectedTrainCar clears this field directly.
		/// </summary>
		private WorldTrainCar selectedTrainCar;
		/// <summary>
		/// World-space offset above the crate, used both when the panel is first created and when
		/// it is overlaid in OnCameraTargetedTrainCar.
		/// </summary>
		private Vector3 loadingPanelOffset = new Vector3(0, 0.4f);
		private NewOrderSystemLoadingPanel loadingPanel;
		/// <summary>
		/// Flat list of every car on every train, filled by CacheAllTrainCars; arrow navigation
		/// walks it as a ring.
		/// </summary>
		private List<WorldTrainCar> allTrainCars = new List<WorldTrainCar>();
		/// <summary>
		/// Set only when entering to acknowledge help that was completed; while it is set,
		/// OnTrainCarFillAnimationComplete spawns no reward doobers.
		/// </summary>
		private SocialHelpManager.SocialHelpRequestEntry completedHelpEntry;
		/// <summary>
		/// Taken from the camera's default tween duration in OnEnter and reused for every focus on
		/// a car.
		/// </summary>
		private float carTargetCameraDuration;
		
		public ManageTrainStationBuildingAction() : base()
		{
			
		}

		public TrainStationBuilding Building
		{
			// The as cast yields null if the managed building is not a TrainStationBuilding.
			get { return building as TrainStationBuilding; }
		}

		public WorldTrainCar SelectedTrainCar
		{
			get
			{
				return selectedTrainCar;
			}
			set
			{
				// Cleanup runs first, so the old car is deselected and loses its cooldown handler
				// before the new value is stored; assigning null only clears the selection.
				CleanupSelectedTrainCar();
				selectedTrainCar = value;
				if (selectedTrainCar != null)
				{
					selectedTrainCar.Selected();
				}
			}
		}
		
		public override void OnEnter()
		{
			// Set before base.OnEnter so that the base action skips its own camera focus and
			// building selection handling.
			focusCameraOnBuilding = false;
			handlesBuildingSelection = false;
			
			base.OnEnter();
			
			carTargetCameraDuration = WorldCamera.ActiveInstance.DefaultTweenDuration;
			SelectedTrainCar = stateData.Get<WorldTrainCar>("trainCar");
			completedHelpEntry = stateData.Get<SocialHelpManager.SocialHelpRequestEntry>("completedHelpEntry");

			// With no train models there is nothing to load, so the action ends before any panel
			// work.
			if (UntimedOrdersManager.GetTrainModels().Count == 0)
			{
				Complete();
				return;
			}
			
			// if we have a selected train car when we enter this action, that means we are either
			// acknowledging help that we got or revealing a train car that is in reward state
			// so we don't need any of the loading panel stuff
			if (SelectedTrainCar != null)
			{
				// In REWARD state the crate only jiggles while fill animations are still running
				// on its train; otherwise the reward is collected. Either way the action then
				// ends.
				if (SelectedTrainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REWARD)
				{
					if (SelectedTrainCar.ParentTrain.TrainCarFillAnimsInProgress > 0)
					{
						SelectedTrainCar.Crate.PlayAnimation("Jiggle");
						Complete();
						return;
					}
					else
					{
						TryHandleRewardCollection();
						Complete();
						return;
					}
				}
				
				// A filled car in REQUEST state with no helper contact just jiggles and ends. A
				// filled car with a helper falls through to the panel setup below.
				if (SelectedTrainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REQUEST &&
				    SelectedTrainCar.TrainCarModel.Filled)
				{
					if (SelectedTrainCar.Crate.HelperContact == null)
					{
						SelectedTrainCar.Crate.PlayAnimation("Jiggle");
						Complete();
						return;
					}
				}
				else
				{
					// Any other state combined with a completed help entry acknowledges that help,
					// and AcknowledgeTrainCarHelp calls Complete itself.
					if (completedHelpEntry != null)
					{
						AcknowledgeTrainCarHelp();
						return;
					}
				}
			}
			else
			{
				Complete();
			}
			
			// Arrival events refresh the arrow buttons, because a newly stopped train can add
			// fillable cars; OnExit removes these handlers.
			foreach (WorldTrain train in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				train.ReachedTrainStationEvent += OnTrainReachedStation;
			}
		
			Owner.Container.HideHud(false, true, false);
			// Camera focus and panel setup both return early when no car is selected.
			TargetSelectedTrainCar();
			InitializeLoadingPanel();
			CacheAllTrainCars();
		}
		
		public override void OnExit()
		{
			base.OnExit();
			
			DestroyLoadingPanel();
			
			// Going through the setter runs CleanupSelectedTrainCar, which deselects the car and
			// drops its cooldown handler.
			SelectedTrainCar = null;
			
			foreach (WorldTrain train in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				train.ReachedTrainStationEvent -= OnTrainReachedStation;
			}
		}
		
		/// <summary>
		/// Undoes what selecting and targeting attached to the current car; the SelectedTrainCar
		/// setter calls it before every assignment.
		/// </summary>
		private void CleanupSelectedTrainCar()
		{
			if (selectedTrainCar != null)
			{
				selectedTrainCar.Deselected();
				selectedTrainCar.TrashedOrderCooldownCompleteEvent -= OnTrashedOrderCooldownComplete;
				selectedTrainCar = null;
			}
		}
		
		public override void OnInputEvent(Core.InputEvents inputEvent, Core.InputManager.InputEventInfo inputEventInfo)
		{
			// handlesInput comes from the base action; when it is off, the event is neither
			// handled here nor forwarded.
			if (!handlesInput) return;
			
			switch (inputEvent)
			{
				case Core.InputEvents.Clicked:
				{
					RaycastHit hit;
					// A click that misses the TrainStation layer, or that hits something without a
					// car model, closes the action.
					if (!RaycastUtils.TryRaycastLayer(1 << LayerMask.NameToLayer("TrainStation"), inputEventInfo.Position, out hit))
					{
						Complete();
						return;
					}
					
					WorldTrainCar trainCar = hit.transform.GetComponent<WorldTrainCar>();
					if (trainCar == null || trainCar.TrainCarModel == null)
					{
						Complete();
						return;
					}
					
					// In REQUEST state an unfilled car becomes selected and gets the camera and
					// panel. A filled car jiggles, and the click still goes on to the base
					// handler.
					if (trainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REQUEST)
					{
						if (!trainCar.TrainCarModel.Filled)
						{
							SelectedTrainCar = trainCar;
							TargetSelectedTrainCar();
							InitializeLoadingPanel();
							return;
						}
						else
						{
							trainCar.Crate.PlayAnimation("Jiggle");
						}
					}
					else
					{
						// In any other train state the reward is taken only when no fill
						// animations are running on the car's train and the reward has not been
						// collected yet.
						if (trainCar.ParentTrain.TrainCarFillAnimsInProgress == 0 && !trainCar.TrainCarModel.RewardCollected)
						{
							SelectedTrainCar = trainCar;
							TryHandleRewardCollection();
							Complete();
							return;
						}
					}
				}
					break;
			}
			
			// Reached by clicks that neither selected a car nor collected a reward, and by every
			// other input event.
			base.OnInputEvent(inputEvent, inputEventInfo);
		}

		/// <summary>
		/// The arrows turn on when GetNumFillableTrainCars reports more than one car: for example,
		/// 2 unfilled cars enable them and 1 disables them.
		/// </summary>
		private void UpdateLoadingPanelArrowButtons() {
			// Don't modify this if coming from a social help request...arrows should be disabled.
			if (loadingPanel == null || SelectedTrainCar.Crate.HelperContact != null)
			{
				return;
			}

			if (GetNumFillableTrainCars() > 1) {
				loadingPanel.EnableArrowButtons(true);
			} else {
				loadingPanel.EnableArrowButtons(false);
			}
		}
		
		private void TargetSelectedTrainCar()
		{
			if (SelectedTrainCar == null)
			{
				return;
			}

			// Removing the handler before adding it leaves exactly one subscription, even when the
			// same car is targeted again.
			SelectedTrainCar.TrashedOrderCooldownCompleteEvent -= OnTrashedOrderCooldownComplete;
			SelectedTrainCar.TrashedOrderCooldownCompleteEvent += OnTrashedOrderCooldownComplete;
			
			WorldCamera.ActiveInstance.FocusOnTarget(SelectedTrainCar.Crate.transform.position, -1, carTargetCameraDuration);
		}
		
		private WorldTrainCar GetFirstSelectableTrainCar()
		{
			foreach (WorldTrain train in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				if (train.TrainModel.TrainState == TrainModel.TrainStates.REWARD)
				{
					continue;
				}
				
				foreach (WorldTrainCar trainCar in train.TrainCars)
				{
					if (IsTrainCarAutoSelectable(trainCar))
					{
						return trainCar;
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// Counts cars that have a model and are not filled, across every train, whatever the
		/// train's state and whether or not it is stopped.
		/// </summary>
		private int GetNumFillableTrainCars()
		{
			int num = 0;
			foreach (WorldTrain train in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				foreach (WorldTrainCar trainCar in train.TrainCars)
				{
					if (trainCar.TrainCarModel != null && !trainCar.TrainCarModel.Filled)
					{
						num++;
					}
				}
			}

			return num;
		}
		
		/// <summary>
		/// Arrow navigation offers a car only if it has a model, its train is not in REWARD, the
		/// car is unfilled and its train is stopped at the station.
		/// </summary>
		private bool IsTrainCarAutoSelectable(WorldTrainCar trainCar)
		{
			if (trainCar.TrainCarModel == null)
			{
				return false;
			}
			
			if (trainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REWARD)
			{
				return false;
			}
			
			if (trainCar.TrainCarModel.Filled)
			{
				return false;
			}
			
			if (!trainCar.ParentTrain.StoppedAtTrainStation)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Grants one reward item for the selected car unless its storage is full. When this was
		/// the last reward the train was waiting on, the train is sent off.
		/// </summary>
		private void TryHandleRewardCollection()
		{
			if (SelectedTrainCar == null)
			{
				return;
			}
			
			ItemDef rewardDef = ItemManager.GetItemDef<ItemDef>(SelectedTrainCar.TrainCarModel.RewardId);

			long itemCount = InventoryManager.GetStorageInventoryCount(rewardDef.StorageType);
			int amount = 1;
			int capacity;
		
			// Every storage type other than goods is checked against building-materials capacity.
			if (rewardDef.StorageType == "goods") {
				capacity = PlayerModel.Instance.GoodsStorageCapacity;
			} else {
				capacity = PlayerModel.Instance.BuildingMaterialsStorageCapacity;
			}
		
			// Example: 49 goods stored with capacity 50 gives 49 + 1 = 50, which is not above 50,
			// so collection goes ahead. With 50 stored, the storage-full widget appears and
			// nothing is marked collected. An empty storage type skips this check.
			if (!string.IsNullOrEmpty(rewardDef.StorageType) && itemCount + amount > capacity) {
				StorageBuildingUpgradeManager.ShowStorageFullWidget(SelectedTrainCar.Crate.transform.position, rewardDef.StorageType);
				return;
			}
			
			// This flag is what the click handler checks to refuse a second collection.
			SelectedTrainCar.TrainCarModel.RewardCollected = true;
			SelectedTrainCar.Crate.CollectReward();
			IDeltaContext context = InventoryManager.AddTrainOrderInventoryItem(
				SelectedTrainCar.TrainCarModel.RewardId, 1, 
				BuildingManager.TrainStationBuilding.Model.BuildingDef,
				selectedTrainCar.TrainCarModel.GetTrackingSource());
			
			Vector3 screenSpace = DooberManager.WorldSpaceToUISpace(SelectedTrainCar.Crate.transform.position);
			LootManager.CreateTweeningLootDoober(context, rewardDef.Id, 1, screenSpace);
			
			if (SelectedTrainCar.TrainCarModel.TrainModel.AllRewardsAccepted)
			{
				SelectedTrainCar.ParentTrain.SendOffRewardTrain();
			}
		}
		
		/// <summary>
		/// Creates the panel on the first call and reuses it after that, re-initialising it for the
		/// current car each time. Selection changes, trashing, cooldown end and order refresh all
		/// come back here.
		/// </summary>
		private void InitializeLoadingPanel()
		{
			if (SelectedTrainCar == null)
			{
				return;
			}
			
			if (loadingPanel == null)
			{
				loadingPanel = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(NewOrderSystemLoadingPanel.ASSET_ID).GetComponent<NewOrderSystemLoadingPanel>();
				loadingPanel.CachedTransform.SetParent(WorldUI.Instance.transform, false);
				// The offset is applied once, right after the panel is parented under the world
				// UI.
				Vector3 loadingPanelPosition = loadingPanel.CachedTransform.position + loadingPanelOffset;
				loadingPanel.CachedTransform.position = loadingPanelPosition;
			}
			
			// The callbacks connect the panel's buttons back to this action's handlers; the help
			// fields identify the order by train id and car index.
			loadingPanel.Init(new NewOrderSystemLoadingPanel.OrderRequirements()
			{
				LoadTarget = SelectedTrainCar.gameObject,
				OrderModel = SelectedTrainCar.TrainCarModel,
				OrderHelpRequestedCallback = OnTrainCarHelpRequested,
				OrderFilledCallback = OnTrainCarFilled,
				OrderTrashedCallback = OnTrainCarOrderTrashed,
				OrderRefreshedCallback = OnTrainCarOrderRefreshed,
				LeftArrowClickedCallback = OnSelectPreviousTrainCar,
				RightArrowClickedCallback = OnSelectNextTrainCar,
				VisitClickedCallback = OnVisitButtonClicked,
				DefaultUIState = GetDefaultLoadingPanelUIState(),
				SocialHelpShowDisabledHelpButton = !selectedTrainCar.ParentTrain.TrainModel.CanRequestHelp,
				SocialHelpType = "untimed-order",
				SocialHelpMajorEntry = selectedTrainCar.ParentTrain.TrainModel.Id,
				SocialHelpMinorEntry = selectedTrainCar.TrainCarModel.IndexOrderInParentTrain,
				HelperContact = selectedTrainCar.Crate.HelperContact,
				FillTokenItemId = GlobalsManager.Get<string>("ft-trains-item-id"),
				CanBeFilledByToken = GlobalsManager.Opt<bool>("ft-system-enabled", false) && (0 < InventoryManager.InventoryItemCount(GlobalsManager.Get<string>("ft-trains-item-id"))),
			});

			// Raised after every Init, not only when the panel is first created.
			Core.GlobalEventDispatcher.DispatchEvent("UNTIMED_ORDER_PANEL_INIT", null);
			
			UpdateLoadingPanelArrowButtons();
		}
		
		/// <summary>
		/// Chooses the panel layout. If fill tokens are enabled and the player holds at least one
		/// train token, it uses a token layout, with or without help. Otherwise it uses OnTop when
		/// a help request is pending for this car, else OnTopTall.
		/// </summary>
		private string GetDefaultLoadingPanelUIState()
		{
			bool helpRequested = SocialHelpManager.UserHasRequestPending(
				"untimed-order",
				selectedTrainCar.ParentTrain.TrainModel.Id,
				selectedTrainCar.TrainCarModel.IndexOrderInParentTrain);

			if (GlobalsManager.Opt<bool>("ft-system-enabled", false) && (0 < InventoryManager.InventoryItemCount(GlobalsManager.Get<string>("ft-trains-item-id"))))
			{
				if (helpRequested) {
					return "FillTokenAvailableNoHelp";
				} else {
					return "FillTokenAvailable";
				}
			}

			if (helpRequested)
			{
				return "OnTop";
			}
			else
			{
				return "OnTopTall";
			}
		}
		
		/// <summary>
		/// Disposes the panel before destroying its GameObject, and clears the field so that a
		/// later InitializeLoadingPanel builds a new one.
		/// </summary>
		private void DestroyLoadingPanel()
		{
			if (loadingPanel != null)
			{
				loadingPanel.Dispose();
				UnityEngine.Object.Destroy(loadingPanel.gameObject);
				loadingPanel = null;
			}
		}

		/// <summary>
		/// The list order follows the order of the trains dictionary's values, then each train's
		/// car order; this defines what next and previous mean.
		/// </summary>
		private void CacheAllTrainCars()
		{
			foreach (WorldTrain train in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				foreach (WorldTrainCar trainCar in train.TrainCars)
				{
					allTrainCars.Add(trainCar);
				}
			}
		}
		
		/// <summary>
		/// Steps around allTrainCars as a ring in searchDirection (1 or -1) and returns the first
		/// auto-selectable car. It returns null after coming back around to the current car.
		/// </summary>
		private WorldTrainCar GetNextSelectableTrainCar(int searchDirection)
		{
			if (selectedTrainCar == null)
				return null;

			// Start with the train car we want to search forward on, and move onto the next one
			int i = allTrainCars.IndexOf(SelectedTrainCar);
			while (true)
			{
				i += searchDirection;

				// Wrap example with 5 cars: from index 0 going -1, i becomes -1 and is reset to 4;
				// from index 4 going +1, i becomes 5, and 5 % 5 gives 0.
				if (i < 0)
				{
					i = allTrainCars.Count - 1;
				}
				else
				{
					i = i % allTrainCars.Count;
				}

				// Reaching the selected car again means a full lap found nothing, which ends the
				// otherwise endless loop.
				if (allTrainCars[i] == SelectedTrainCar)
				{
					return null;
				}
				else if (IsTrainCarAutoSelectable(allTrainCars[i]))
				{
					return allTrainCars[i];
				}
			}
		}
		
		private void OnCameraTargetedTrainCar()
		{
			if (loadingPanel == null)
			{
				return;
			}
			
			NGUIMath.OverlayPosition(loadingPanel.transform, SelectedTrainCar.Crate.transform.position + loadingPanelOffset,
			                                              WorldCamera.ActiveInstance.Camera, KittyUICamera.ActiveInstance);
			Vector3 pos = loadingPanel.transform.position;
			pos.z = 0;
			loadingPanel.transform.position = pos;
			loadingPanel.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Marks the crate as having requested help, then closes the action.
		/// </summary>
		private void OnTrainCarHelpRequested()
		{
			selectedTrainCar.Crate.OrderHelpedRequested();
			Complete();
		}

		/// <summary>
		/// Treats the car as filled by the helper: sets Filled, counts one fill animation on the
		/// train and plays the helped sequence. If this completes the train, it switches the train
		/// to REWARD, then records the helper and deletes the request.
		/// </summary>
		private void AcknowledgeTrainCarHelp()
		{
			SelectedTrainCar.TrainCarModel.Filled = true;
			SelectedTrainCar.ParentTrain.TrainCarFillAnimsInProgress++;
			// The completion handler decrements the train's counter and may send the train off;
			// rewards are skipped there because completedHelpEntry is set.
			SelectedTrainCar.Crate.FillAnimationCompleteEvent += OnTrainCarFillAnimationComplete;
			SelectedTrainCar.Crate.PlayHelpedFillSequence();
			SelectedTrainCar.Crate.DestroyHelpReadyParticleSystem();
			
			if (SelectedTrainCar.ParentTrain.TrainModel.Filled)
			{
				SelectedTrainCar.ParentTrain.TrainModel.TrainState = TrainModel.TrainStates.REWARD;
			}
			
			SelectedTrainCar.TrainCarModel.HelperUserId = completedHelpEntry.HelperUserId;
			
			SocialHelpManager.DeleteRequest(completedHelpEntry.RequestId, true);
			
			// The floating thank-you text needs the helper's contact info to build the player
			// name.
			if (SelectedTrainCar.Crate.HelperContact != null &&
			    SelectedTrainCar.Crate.HelperContact.Info != null)
			{
				var helperName = ContactsManager.ConstructPlayerName(SelectedTrainCar.Crate.HelperContact);
				InvalidActionParams iap = new InvalidActionParams
				{
					Type = InvalidActionType.SocialHelpAcknowledged,
					WorldAnchor = SelectedTrainCar.transform.position,
					FloatingText = LocalizationUtils.Get("social-help-got-helped-order-fill",new Dictionary<string, string> { {"{PLAYER_NAME}", helperName} })
				};
				WorldUI.Instance.InvalidActionManager.ShowInvalidAction(iap);
			}

			ActionTracker.Track("untimedordercratesfilled", 1, true);
			Complete();
		}

		private void OnTrainCarFilled(GameObject trainCarGO, List<IDeltaContext> rewardContextsToApply, bool fillTokenUsed)
		{
			WorldTrainCar trainCar = trainCarGO.GetComponent<WorldTrainCar>();
			
			trainCar.TrainCarModel.Filled = true;
			trainCar.TrainCarModel.FilledByToken = fillTokenUsed;
			trainCar.Crate.RemoveSocialHelpRequestListeners();

			// Rewards are stored on the car and turned into doobers only when the fill animation
			// finishes.
			trainCar.RewardContextsToApply = rewardContextsToApply;
			trainCar.ParentTrain.TrainCarFillAnimsInProgress++;
			trainCar.Crate.FillAnimationCompleteEvent += OnTrainCarFillAnimationComplete;
			trainCar.Crate.PlayFillSequence();

			string majorEntry = selectedTrainCar.ParentTrain.TrainModel.Id;
			string minorEntry = selectedTrainCar.TrainCarModel.IndexOrderInParentTrain;
			// Any pending help request this player made for the order is deleted, because the
			// order no longer needs help.
			SocialHelpManager.SocialHelpRequestEntry requestEntry = SocialHelpManager.GetUsersPendingRequestEntry("untimed-order", majorEntry, minorEntry);
			if (requestEntry != null)
			{
				SocialHelpManager.DeleteRequest(requestEntry.RequestId, false);	
			}
			
			// When this fill completes the train, help state is cleared on every car and the train
			// moves to REWARD; sending it off waits for its fill animations to finish.
			if (trainCar.ParentTrain.TrainModel.Filled)
			{
				foreach (WorldTrainCar tc in trainCar.ParentTrain.TrainCars)
				{
					if (tc.Crate != null)
					{
						tc.Crate.HelperContact = null;
					}

					if (tc.TrainCarModel != null)
					{
						tc.TrainCarModel.HelperUserId = null;
						tc.TrainCarModel.HelpRequested = false;
					}
				}
				trainCar.ParentTrain.RemoveAllSocialHelpListeners();
				trainCar.ParentTrain.TrainModel.TrainState = TrainModel.TrainStates.REWARD;
			}

			ActionTracker.Track("untimedordercratesfilled", 1, true);
			Complete();
		}
		
		private void OnTrainReachedStation()
		{
			UpdateLoadingPanelArrowButtons();
		}
		
		private void OnTrainCarFillAnimationComplete(WorldTrainCar trainCar)
		{
			// Unsubscribes first, so a later fill on the same crate gets exactly one callback.
			trainCar.Crate.FillAnimationCompleteEvent -= OnTrainCarFillAnimationComplete;

			Vector3 screenSpacePos = DooberManager.WorldSpaceToUISpace(trainCar.Crate.transform.position);
			
			// Don't give reward for help-complete gameplay
			if (completedHelpEntry == null && trainCar.RewardContextsToApply != null)
			{
				// Only XP and soft-currency contexts produce doobers here; other context types are
				// passed over.
				for (int i = 0; i < trainCar.RewardContextsToApply.Count; i++)
				{
					IDeltaContext context = trainCar.RewardContextsToApply[i];

					if (context is XpDeltaContext)
					{
						DooberManager.Instance.AddXPDoober(new Doobers.DooberParams()
							{
								Context = context,
								Data = new Dictionary<string, object>()
								{
									{ "itemquantity", (int)context.DeltaValue }
								},
								Icon = "xp-icon",
								StartPosUIWorldSpace = DooberManager.RandomizeUIStartPoint(screenSpacePos)
							});
					}
					else if (context is CurrencyDeltaContext)
					{
						DooberManager.Instance.AddSoftCurrencyDoober(new Doobers.DooberParams()
							{
								Context = context,
								Data = new Dictionary<string, object>()
								{
									{ "itemquantity", (int)context.DeltaValue }
								},
								Icon = "soft-currency-icon",
								StartPosUIWorldSpace = DooberManager.RandomizeUIStartPoint(screenSpacePos)
							});
					}
				}

				// Emptied after the doobers are spawned, so a repeated completion adds nothing.
				trainCar.RewardContextsToApply.Clear();
			}
			
			// Decrements and clamps at zero: a counter of 1 becomes 0, and a counter of 0 stays 0.
			trainCar.ParentTrain.TrainCarFillAnimsInProgress = Math.Max(0, --trainCar.ParentTrain.TrainCarFillAnimsInProgress);
			
			// The train departs only when it is filled and this was its last running fill
			// animation.
			if (trainCar.ParentTrain.TrainModel.Filled && trainCar.ParentTrain.TrainCarFillAnimsInProgress == 0)
			{
				trainCar.ParentTrain.SendOffRequestTrain();
			}
		}
		
		private void OnTrainCarOrderTrashed(GameObject trainCarGO)
		{
			WorldTrainCar trainCar = trainCarGO.GetComponent<WorldTrainCar>();
			
			trainCar.Crate.RemoveSocialHelpRequestListeners();
			
			// Trashing starts a cooldown on the car; when it ends, OnTrashedOrderCooldownComplete
			// reloads the panel if this car is still selected.
			trainCar.TrashedOrderCooldownCompleteEvent += OnTrashedOrderCooldownComplete;
			trainCar.TrashOrder();
			InitializeLoadingPanel();

			// Deletes the help request keyed by train id and car index, since the order it
			// referred to has been trashed.
			SocialHelpManager.DeleteRequest("untimed-order", trainCar.ParentTrain.TrainModel.Id, trainCar.TrainCarModel.IndexOrderInParentTrain, false);
		}
		
		private void OnTrashedOrderCooldownComplete(WorldTrainCar trainCar)
		{
			if (trainCar == SelectedTrainCar)
			{
				trainCar.TrashedOrderCooldownCompleteEvent -= OnTrashedOrderCooldownComplete;
				InitializeLoadingPanel();
			}
		}
		
		/// <summary>
		/// Adds back the help listeners that filling or trashing removed, refreshes the order and
		/// reloads the panel.
		/// </summary>
		private void OnTrainCarOrderRefreshed(GameObject trainCarGO)
		{
			WorldTrainCar trainCar = trainCarGO.GetComponent<WorldTrainCar>();
			
			trainCar.Crate.AddSocialHelpRequestListeners();
			
			trainCar.RefreshOrder();
			
			InitializeLoadingPanel();
		}
		
		private void OnVisitButtonClicked(string userId)
		{
			// Requests a visit to the given user's default world, then ends this action.
			Owner.Container.DispatchEvent("OnVisitWorld", new Core.PropertyContainer("worldName", "default", "userId", userId));
			Complete();
		}
		
		private void OnSelectNextTrainCar(GameObject trainCarGO)
		{
			SelectNextTrainCar(1);
		}
		
		private void OnSelectPreviousTrainCar(GameObject trainCarGO)
		{
			SelectNextTrainCar(-1);
		}

		/// <summary>
		/// Does nothing when no other selectable car exists; otherwise moves the selection, camera
		/// and panel to the car found.
		/// </summary>
		private void SelectNextTrainCar(int searchDirection)
		{
			WorldTrainCar newTrainCar = GetNextSelectableTrainCar(searchDirection);
			
			if (newTrainCar == null)
			{
				return;
			}
			
			SelectedTrainCar = newTrainCar;
			TargetSelectedTrainCar();
			InitializeLoadingPanel();
		}
		
		protected override bool ShouldJiggle { get { return false; } }
	}
}
