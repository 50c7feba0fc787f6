/*
 * Shows another player's world and, on the social help path, lets the visitor act on that player's
 * help requests. With a userId, OnInit starts a task group that fetches the world state, contact
 * info, friend list and, when social help is on, active and completed help requests; base.OnInit
 * runs only after every task succeeds, and any failure shows an error popup and leaves. With a
 * ready worldState it loads at once, without a contact or friend data. OnLoaded sets the UI's
 * friendability and then creates the action state machine, which later events, the back button and
 * the friend actions all push onto. InitializeWorld strips production timers and rewrites train
 * and timed order cargo to match the active help requests.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Core;
using Core.AsyncTasks;
using gs.data;
using Kitty.Managers;
using Kitty.Analytics;
using Kitty.Social.Contacts;
using Kitty.Social.Help.Ops;
using Kitty.Social.World.Ops;
using Kitty.GameStates.World;
using Kitty.GameStates.World.UI;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.WorldViewer;
using Kitty.Services;
using Kitty.UI.Popup;
using Kitty.Utils;
using Kitty.GameStates.Visit.Actions;
using Kitty.GameStates.Visit.Lockboxes;
using Kitty.Tracking;

namespace Kitty.GameStates.Visit
{
	/// <summary>
	/// Visit state.  Displays someone else's world in read-only mode.
	/// Arguments:
	///		"userId" (string): the user id of the user whose world to view.
	///		"returnWorldName" (string): the name of the world to return to when exiting.
	/// </summary>
	public class VisitState : WorldViewerState<VisitUI>
	{
		/// <summary>
		/// contact is only assigned on the userId path, so with a passed worldState it stays null.
		/// </summary>
		public string HostPlayerId
		{
			get { return contact.UserId; }
		}

		/// <summary>
		/// Holds either the "state" entry of the fetched world state or the passed "worldState"
		/// dictionary.
		/// </summary>
		public override IDictionary<string, object> State
		{
			get { return state; }
		}

		/// <summary>
		/// base.OnInit is deferred on the userId path until all fetches succeed, so world loading
		/// never starts with partial data.
		/// </summary>
		public override void OnInit()
		{
			// Extra data
			extraData = stateData.Get<Dictionary<string, object>>("extraData");

			returnWorldName = (string) stateData["returnWorldName"];

			// Prepare state data.
			if (stateData.ContainsKey("userId"))
			{
				// Fetch player info.
				string userId = stateData.Get<string>("userId");
				contact = ContactsManager.GetContactById(userId);

				// Shared by every failure callback; when several tasks fail, the last callback to
				// run decides the message shown in the error popup.
				gs.APIError loadError = null;

				GetWorldStateOp worldStateTask = new GetWorldStateOp(contact);
				worldStateTask.OperationSucceeded += (data) => { state = Data.Get<IDictionary<string, object>>(data, "state"); };
				worldStateTask.OperationFailed += (error) => { loadError = error; };

				// fetchFromServer is false, so this request does not go to the server for the
				// contact's info.
				ContactInfoRequest infoTask = ContactsManager.CreateGetContactInfoRequest(new[] { contact }, fetchFromServer: false);
				infoTask.TaskError += (_) => loadError = infoTask.ErrorResult;

                IFriendListRequest friendsTask = ContactsManager.CreateGetFriendsListRequest(false);
                friendsTask.TaskError += (_) => loadError = friendsTask.ErrorResult;
                // friends is replaced only on success; otherwise it keeps its empty initial array.
                friendsTask.TaskCompleted += (_) => friends = friendsTask.Friends;

				GetUsersCompletedHelpRequestsOp completedHelpRequestsTask = null;
				GetUsersActiveHelpRequestsOp activeHelpRequestsTask = null;
				// With social help off, no help request tasks are created and both help request
				// lists stay null.
				if(SocialHelpManager.IsSocialHelpEnabled)
				{
					// Grab any active requests for the visited friend from the data we passed, if it exists.
					activeHelpRequests = Data.Opt<List<SocialHelpManager.SocialHelpRequestEntry>>(extraData, "activeHelpRequestEntries", null);

					// If no data was passed in, fetch it from the server.
					if(activeHelpRequests == null)
					{
						activeHelpRequestsTask = SocialHelpManager.GetUsersActiveHelpRequestsTask(userId);
						activeHelpRequestsTask.OperationFailed += (_) => loadError = activeHelpRequestsTask.ErrorResponse;
						activeHelpRequestsTask.OperationSucceeded += (responseData) => 
						{
							activeHelpRequests = SocialHelpManager.CreateRequestEntriesListFromData(responseData);

							// Special case is competition data, which we add as a help request even though it's not
							// actually a help request, so we can let the player interact with their own 
							// Competition Pot in the visit flow
							if(CompetitionDataManager.Instance != null)
							{
								// The competition entry is added to the list like a help request,
								// so the visit flow can show the player's competition pot.
								SocialHelpManager.SocialHelpRequestEntry entry = CompetitionDataManager.Instance.GetPlayerHelpRequest(userId);
								if(entry != null)
								{
									activeHelpRequests.Add(entry);
								}
							}

							// Sort the entries by timestamp, descending order
							if(activeHelpRequests != null)
							{
								// Comparing b against a gives newest first; for example timestamps
								// 100 and 200 sort as 200, then 100.
								activeHelpRequests.Sort((SocialHelpManager.SocialHelpRequestEntry a, SocialHelpManager.SocialHelpRequestEntry b) =>
								{
									return b.CreationTimestamp.CompareTo(a.CreationTimestamp);
								});
							}
						};
					}

					completedHelpRequestsTask = SocialHelpManager.GetUsersCompletedHelpRequestsTask(userId);
					completedHelpRequestsTask.OperationFailed += (_) => loadError = completedHelpRequestsTask.ErrorResponse;
					completedHelpRequestsTask.OperationSucceeded += (responseData) => 
					{ 
						completedHelpRequests = SocialHelpManager.CreateRequestEntriesListFromData(responseData);
					};
				}

				// Optional tasks must be added before StartTask so the group waits for them too.
				AsyncTaskGroup taskGroup = new AsyncTaskGroup(worldStateTask, infoTask, friendsTask);
				if(completedHelpRequestsTask != null)
				{
					taskGroup.AddTask(completedHelpRequestsTask);
				}
				else
				{
					// Only reached when social help is off.
					completedHelpRequests = null;
				}

				if(activeHelpRequestsTask != null)
				{
					taskGroup.AddTask(activeHelpRequestsTask);
				}

				taskGroup.TaskCompleted += (_) =>
				{
					// Object is ready, start loading it.
					base.OnInit();
				};

				taskGroup.TaskError += (_) =>
				{
					// Error fetching world state.
					PopupManager.Queue.Push("generic", properties: new PropertyContainer(
						"numButtons", 1,
						"titleText", LocalizationUtils.Get("oh-no"),
						"bodyText", loadError.Message,
						"button1Text", LocalizationUtils.Get("ok")
					));
					ReturnToPreviousWorld();
				};

				taskGroup.StartTask();
			}
			else if(stateData.ContainsKey("worldState"))
			{
				// On this path no contact is fetched, friends stays empty and the help request
				// lists are not filled.
				state = (IDictionary<string, object>) stateData["worldState"];
				base.OnInit();
			}
			else
			{
				logger.Error("VisitState was not given sufficient data to show a world.");
				ReturnToPreviousWorld();
			}

			// Subscribed on every path, including the one that leaves at once; OnExit removes it.
			SocialHelpManager.RequestCompletedEvent += OnSocialHelpRequestCompleted;
		}

		public override void OnExit()
		{
			// The spawner is torn down both here and in UnloadWorld; setting it to null makes the
			// second teardown a no-op.
			if(lockboxSpawner != null)
			{
				lockboxSpawner.Ignore();
				lockboxSpawner.Dispose();
				lockboxSpawner = null;
			}

			base.OnExit();
			// Null when the world never finished loading, because OnLoaded creates the machine.
			if (actionStateMachine != null)
			{
				actionStateMachine.Dispose();
			}
			SocialHelpManager.RequestCompletedEvent -= OnSocialHelpRequestCompleted;
		}

		public override void OnStateMachineEvent(string e, PropertyContainer data)
		{
			base.OnStateMachineEvent(e, data);

			switch (e)
			{
				case "EnterWorldStateTransition.TRANSITION_FINISHED_EVENT":
					// Clearing the stack puts idle at the bottom, and the intro action runs on top
					// of it.
					actionStateMachine.ChangeState(new VisitIdleAction(), clearStack: true);
					actionStateMachine.PushState(new VisitIntroAction());
					break;
				case "exit_visit_event":
					ReturnToPreviousWorld();
					break;
				case "report_visit_event":
					ReportPlayer();
					break;
				case "add_friend_visit_event":
					AddPlayerAsFriend();
					break;
				case "remove_friend_visit_event":
					RemovePlayerAsFriend();
					break;
				case "OnGiveFocus":
					// The focus handler comes from the event data under "focusHandler".
					actionStateMachine.PushState(new FocusAction(data.Get<IFocusHandler>("focusHandler")));
					break;
			}
		}

		/// <summary>
		/// Open actions get the back button first; only when none handles it does the visit ask for
		/// quit confirmation. Both branches report whether the press was consumed.
		/// </summary>
		public override bool HandleBackButton()
		{
			if (!actionStateMachine.HandleBackButton())
			{
				PopupManager.Queue.Push("generic", (BasePopup popup) => { ReturnToPreviousWorld(); }, properties:
					new PropertyContainer(
						"numButtons", 2,
						"titleText", LocalizationUtils.Get("visit-quit-confirm-title"),
						"bodyText", LocalizationUtils.Get("visit-quit-confirm-body"),
						"button1Text", LocalizationUtils.Get("cta-yes"),
						"button2Text", LocalizationUtils.Get("cta-no")));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Friendability is set before base.OnLoaded, and the action machine is created after it,
		/// so events and back presses that reach the machine need loading to have finished.
		/// </summary>
		protected override void OnLoaded()
		{
			Container.Contact = contact;
			// Without a contact the UI shows no friend option.
			Container.ContactFriendability = contact != null ? GetFriendabilityState(contact, friends) : VisitUI.Friendability.None;

			base.OnLoaded();

			actionStateMachine = new StateMachine<VisitState>(this);
		}

		protected override void InitializeWorld()
		{
			base.InitializeWorld();

			// The lockbox spawner covers every grid of the loaded world.
			lockboxSpawner = new FriendLockboxSpawner(LockboxManager.WorldLockboxModel, World, World.GetAllGrids());
			lockboxSpawner.Init();

			// Set Shindigs to view mode
			KittyServices.Shindigs.LoadView(World, false);

			// Production state is cleared before help orders are rewritten, so the visited world
			// shows no production timers or queued goods.
			ScrubBuildings();

			SpoofSocialHelpOrders();
            GlobalEventDispatcher.DispatchEvent("VISIT", null);
		}

		protected override void UnloadWorld()
		{
			if (lockboxSpawner != null)
			{
				lockboxSpawner.Ignore();
				lockboxSpawner.Dispose();
				lockboxSpawner = null;
			}

			base.UnloadWorld();
		}

		/// <summary>
		/// Every placed production building loses its timer, queued goods and completed goods, and
		/// the timed orders building, if present, loses its timer and hides its countdown.
		/// </summary>
		private void ScrubBuildings()
		{
			foreach(ProductionBuilding building in BuildingManager.PlacedBuildings.Values.OfType<ProductionBuilding>())
			{
				building.Timer = null;
				building.Model.TimerId = null;
				building.ClearQueuedGoods();
				building.Model.CompletedGoodIds = new List<string>();
			}

			TimedOrdersBuilding timedOrdersBuilding = BuildingManager.GetBuildingOfType(typeof(TimedOrdersBuilding)) as TimedOrdersBuilding;
			if(timedOrdersBuilding != null)
			{
				timedOrdersBuilding.Timer = null;
				timedOrdersBuilding.Model.TimerId = null;
				timedOrdersBuilding.CountdownHidden = true;
			}
		}

		#region Social Help 

		/// <summary>
		/// Display the order happening on the train
		/// Replace untimed order model cargo data with the request data 
		/// </summary>
		private void SpoofSocialHelpOrders()
		{
			SocialHelpSpoofUntimedOrders();
			SocialHelpSpoofTimedOrders();
		}

		/// <summary>
		/// For each "untimed-order" request, MajorEntry selects the train and MinorEntry, parsed as
		/// an int, selects the car.
		/// </summary>
		private void SocialHelpSpoofUntimedOrders()
		{
			List<SocialHelpManager.SocialHelpRequestEntry> untimedOrderEntries = SocialHelpManager.GetRequestEntriesMatchingRequirements(activeHelpRequests,
				"untimed-order",
				string.Empty,
				string.Empty).ToList();

			if (untimedOrderEntries != null)
			{
				foreach (SocialHelpManager.SocialHelpRequestEntry helpRequestEntry in untimedOrderEntries)
				{
					// Get the train model for this request
					DataModel.TrainModel trainModel = UntimedOrdersManager.GetTrainModel(helpRequestEntry.MajorEntry);
					if (trainModel == null)
					{
						continue;
					}

					// int.Parse throws a FormatException if MinorEntry is not numeric.
					int trainCarIndex = int.Parse(helpRequestEntry.MinorEntry);

					// Check if the train is in the reward state
					// If so, re-initialize it with random settings
					if (trainModel.TrainState == DataModel.TrainModel.TrainStates.REWARD)
					{
						// Unity's integer Range excludes the upper bound, so numCars is 1 to 5 and
						// the car index is 0 to numCars − 1; for example 3 cars gives index 0, 1
						// or 2.
						int numCars = UnityEngine.Random.Range(1, 6);
						trainCarIndex = UnityEngine.Random.Range(0, numCars);

						var orderSpecs = UntimedOrdersManager.GetOrderRequirementsAndRewardData(numCars);

						// Create a new train model and active it with the request data
						trainModel = UntimedOrdersManager.CreateTrainModel(helpRequestEntry.MajorEntry, false, orderSpecs);
						// In this branch the randomly chosen car gets the request's cargo, and the
						// whole train is disposed and reinitialized from the new model.
						SocialHelpSpoofOrderCargoData(trainModel.TrainCarModels[trainCarIndex], helpRequestEntry);

						WorldTrain train = WorldTrainsManager.Instance.GetTrain(helpRequestEntry.MajorEntry);
						if (train == null)
						{
							continue;
						}
						train.Dispose();
						train.Init(trainModel, newTrain: false);
					}
					// On the other hand, if it's still arriving, simply change the cargo for that train car,
					// if it hasn't been filled yet
					else if (trainModel.TrainCarModels[trainCarIndex].Filled && string.IsNullOrEmpty(trainModel.TrainCarModels[trainCarIndex].HelperUserId))
					{
						SocialHelpSpoofOrderCargoData(trainModel.TrainCarModels[trainCarIndex], helpRequestEntry);

						WorldTrain train = WorldTrainsManager.Instance.GetTrain(helpRequestEntry.MajorEntry);
						if (train == null)
						{
							continue;
						}

						WorldTrainCar trainCar = train.GetTrainCar(int.Parse(helpRequestEntry.MinorEntry));
						if (trainCar == null)
						{
							continue;
						}
						
						trainCar.Dispose();
						trainCar.Init(train, trainModel.TrainCarModels[trainCarIndex]);

					}
				}
			}
		}

		/// <summary>
		/// Timed orders are rewritten only when exactly one "timed-order" request exists; with none
		/// or several, the server's model is kept.
		/// </summary>
		private void SocialHelpSpoofTimedOrders()
		{
			List<SocialHelpManager.SocialHelpRequestEntry> timedOrderEntries = SocialHelpManager.GetRequestEntriesMatchingRequirements(activeHelpRequests,
				"timed-order",
				string.Empty,
				string.Empty).ToList();

			if (timedOrderEntries != null)
			{
				bool shouldSpoofModel = false;
				if (timedOrderEntries.Count == 1)
				{
					SocialHelpManager.SocialHelpRequestEntry helpRequestEntry = timedOrderEntries[0];

					DataModel.TimedOrdersOrderSetModel currentOrderSet = TimedOrdersManager.Instance.GetOrderSetModel(helpRequestEntry.MajorEntry);
					if (currentOrderSet != null)
					{
						// The model is rewritten when the order set is active but not loading,
						// when it is loading and the matching cargo is filled with no helper, or
						// when the order set is not active at all.
						if (currentOrderSet.TimedOrdersModel.TimedOrderState == DataModel.TimedOrdersModel.TimedOrderStates.ACTIVE)
						{
							// The server comes with an active order set, but we want to spoof it to be in the loading state
							if (currentOrderSet.OrderSetState != DataModel.TimedOrdersOrderSetModel.States.Loading)
							{
								shouldSpoofModel = true;
							}
							else
							{
								// The order set is already loading, but we need to spoof the model if the request has not been completed
								foreach (DataModel.TimedOrdersCargoModel cargoModel in currentOrderSet.CargoModels)
								{
									if(cargoModel.Id == helpRequestEntry.MinorEntry)
									{
										if(cargoModel.Filled && string.IsNullOrEmpty(cargoModel.HelperUserId))
										{
											shouldSpoofModel = true;
										}
										break;
									}
								}
							}
						}
						else
						{

							// The server comes with the timed order set IDLE or COMPLETED.  The only way the logic gets here is because the player is testing on their own device 
							// and likely started and finished a timed order.  To play nice with testing, just spoof the data anyways.
							shouldSpoofModel = true;
						}
					}

					// We spoof the model here
					if (shouldSpoofModel)
					{
						// Create a new timed orders model and make it active based off what the server returned
						DataModel.TimedOrdersModel timedOrdersModel = TimedOrdersManager.Instance.CreateTimedOrdersModel(forceDefaultState: true, spawnTimeSet: true);
						timedOrdersModel.TimedOrderState = DataModel.TimedOrdersModel.TimedOrderStates.ACTIVE;
						DataModel.TimedOrdersOrderSetModel spoofedCurrentOrderSetModel = timedOrdersModel.OrderSetModels.FirstOrDefault(x => x.Id == helpRequestEntry.MajorEntry);

						if (spoofedCurrentOrderSetModel != null)
						{
							foreach (DataModel.TimedOrdersOrderSetModel orderSetModel in timedOrdersModel.OrderSetModels)
							{
								// The spoofed order set model is the one that's currently loading
								if (orderSetModel == spoofedCurrentOrderSetModel)
								{
									orderSetModel.OrderSetState = DataModel.TimedOrdersOrderSetModel.States.Loading;
								}
								// Other orders sets are either filled or waiting to load
								else
								{
									// States follow DisplayIndex; for example if the spoofed set
									// has index 2, sets 0 and 1 become Filled and sets 3 and above
									// WaitingToLoad.
									if (orderSetModel.DisplayIndex < spoofedCurrentOrderSetModel.DisplayIndex)
									{
										orderSetModel.OrderSetState = DataModel.TimedOrdersOrderSetModel.States.Filled;
									}
									else
									{
										orderSetModel.OrderSetState = DataModel.TimedOrdersOrderSetModel.States.WaitingToLoad;
									}
								}
							}

							// Based off the new spoofed data, re-initialize the timed orders building
							TimedOrdersBuilding timedOrdersBuilding = (TimedOrdersBuilding) BuildingManager.GetBuildingOfType(typeof(TimedOrdersBuilding));
							if (timedOrdersBuilding != null)
							{
								DataModel.TimedOrdersCargoModel cargoModel = spoofedCurrentOrderSetModel.CargoModels.FirstOrDefault(x => x.Id == helpRequestEntry.MinorEntry);
								if (cargoModel != null)
								{
									SocialHelpSpoofOrderCargoData(cargoModel, helpRequestEntry);

									// Spoof the timed orders manager state now so the building is initialized correctly pulling from that state
									TimedOrdersManager.Instance.TimedOrdersModel = timedOrdersModel;

									string buildingType = timedOrdersBuilding.BuildingType;
									DataModel.Buildings.BaseBuildingModel timedOrdersBuildingModel = timedOrdersBuilding.Model;
									// The building is rebuilt with its own model and building
									// type, so only the order data changes.
									timedOrdersBuilding.Dispose();
									timedOrdersBuilding.Init(timedOrdersBuildingModel, buildingType, false);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Marks the order unfilled and copies the request's good, count and rewards into it.
		/// OrderSpoofed tells CompleteSocialHelpRequest not to send a completion to the server for
		/// this entry.
		/// </summary>
		private void SocialHelpSpoofOrderCargoData(DataModel.BaseOrderModel orderModel, SocialHelpManager.SocialHelpRequestEntry entry)
		{
			orderModel.Filled = false;
			orderModel.RequiredGoodId = entry.GoodId;
			orderModel.RequiredGoodCount = entry.GoodCount;
			orderModel.XpReward = entry.XpReward;
			orderModel.CoinReward = entry.CoinReward;

			entry.OrderSpoofed = true;
		}

		/// <summary>
		/// A null entry is ignored. Otherwise the entry is tracked, moved from the active list to
		/// the completed list, and the completed list is created if it was null.
		/// </summary>
		public void CompleteSocialHelpRequest(SocialHelpManager.SocialHelpRequestEntry entry)
		{
			if (entry == null)
			{
				return;
			}

			if (!entry.OrderSpoofed)
			{
				SocialHelpManager.CompleteRequest(entry.UserId, entry.RequestId);
			}

            AnalyticsManager.TrackEvent(new SocialSendGiftTracking(SocialHelpManager.GetTrackingCategory(entry), entry.GoodId, entry.GoodCount, entry.RequestId, entry.UserId, "AM"));

			activeHelpRequests.Remove(entry);

			if(completedHelpRequests == null)
			{
				completedHelpRequests = new List<SocialHelpManager.SocialHelpRequestEntry>();
			}
			completedHelpRequests.Add(entry);
		}

		private void OnSocialHelpRequestCompleted()
		{
			ActionTracker.Track("totalneighborshelped");
		}

		/// <summary>
		/// The key is built from the help type; for example "timed-order" reads
		/// "social-help-unlocked-timed-order" from extraData, which defaults to false.
		/// </summary>
		public bool IsSocialHelpUnlocked(string helpType)
		{
			string socialHelpUnlockedKey = string.Format("social-help-unlocked-{0}", helpType);
			return Data.Opt<bool>(extraData, socialHelpUnlockedKey, false);
		}

		#endregion


		/// <summary>
		/// ON_VISIT_EXIT is sent before the state changes, so listeners run while this visit is
		/// still the current state.
		/// </summary>
		private void ReturnToPreviousWorld()
		{
			// Notify subscribers of an ending visit.
            GlobalEventDispatcher.DispatchEvent("ON_VISIT_EXIT", null);

			controller.ChangeState("World", new PropertyContainer(
				"worldName", returnWorldName
			));
		}

		/// <summary>
		/// The popup callback opens the support page.
		/// </summary>
		private void ReportPlayer()
		{
			PopupManager.Queue.Push("generic", (BasePopup popup) => { UrlUtils.OpenSupportPage(); }, properties:
				new PropertyContainer(
					"numButtons", 2,
					"titleText", LocalizationUtils.Get("oh-no"),
					"bodyText", "Reporting a player doesn't work yet.  Visit our support site?",
					"button1Text", LocalizationUtils.Get("cta-yes"),
					"button2Text", LocalizationUtils.Get("cta-no")));
		}

		/// <summary>
		/// Friendability is set to None while the action runs. On completion, a fetched list
		/// replaces friends, a result popup is queued, and friendability is recomputed from the
		/// possibly updated list.
		/// </summary>
		private void AddPlayerAsFriend()
		{
			Container.ContactFriendability = VisitUI.Friendability.None;
			AddFriendAction action = new AddFriendAction(contact);
			action.OnComplete += (_) =>
			{
				if(action.Succeeded)
				{
					if (action.FetchedContacts != null)
					{
						friends = action.FetchedContacts;
					}

					PopupManager.Queue.Push("generic", properties:
						new PropertyContainer(
							"numButtons", 1,
							"titleText", LocalizationUtils.Get("success"),
							"bodyText", LocalizationUtils.Get("social-add-friend-success"),
							"button1Text", LocalizationUtils.Get("ok")));
				}
				else
				{
					PopupManager.Queue.Push("generic", properties:
						new PropertyContainer(
							"numButtons", 1,
							"titleText", LocalizationUtils.Get("oh-no"),
							"bodyText", LocalizationUtils.Get("social-add-friend-failure"),
							"button1Text", LocalizationUtils.Get("ok")));
				}

				Container.ContactFriendability = GetFriendabilityState(contact, friends);
			};

			actionStateMachine.PushState(action);
		}

		/// <summary>
		/// Works like AddPlayerAsFriend, with RemoveFriendAction and the remove messages; the old
		/// friend list is kept if the refresh failed.
		/// </summary>
		private void RemovePlayerAsFriend()
		{
			Container.ContactFriendability = VisitUI.Friendability.None;
			RemoveFriendAction action = new RemoveFriendAction(contact);
			action.OnComplete += (_) =>
			{
				if(action.Succeeded)
				{
					if (action.FetchedContacts != null)
					{
						friends = action.FetchedContacts;
					}

					PopupManager.Queue.Push("generic", properties:
						new PropertyContainer(
							"numButtons", 1,
							"titleText", LocalizationUtils.Get("success"),
							"bodyText", LocalizationUtils.Get("social-remove-friend-success"),
							"button1Text", LocalizationUtils.Get("ok")));
				}
				else
				{
					PopupManager.Queue.Push("generic", properties:
						new PropertyContainer(
							"numButtons", 1,
							"titleText", LocalizationUtils.Get("oh-no"),
							"bodyText", LocalizationUtils.Get("social-remove-friend-failure"),
							"button1Text", LocalizationUtils.Get("ok")));
				}

				Container.ContactFriendability = GetFriendabilityState(contact, friends);
			};

			actionStateMachine.PushState(action);
		}

		/// <summary>
		/// Returns None for a player who is a Facebook friend, who is on the Config network, or
		/// when friends cannot be managed. Otherwise it matches by UserId: a player found in
		/// allFriends is Unfriendable, and anyone else is Friendable.
		/// </summary>
		private VisitUI.Friendability GetFriendabilityState(Contact player, IEnumerable<Contact> allFriends)
		{
			if (player.IsFacebookFriend)
			{
				return VisitUI.Friendability.None;
			}
			if (player.BackingNetwork == BackingNetwork.Config)
			{
				return VisitUI.Friendability.None;
			}
			if (!ContactsManager.CanManageFriends)
			{
				return VisitUI.Friendability.None;
			}
			return allFriends.Any(friend => friend.UserId == player.UserId)
				? VisitUI.Friendability.Unfriendable
				: VisitUI.Friendability.Friendable;
		}

		public List<SocialHelpManager.SocialHelpRequestEntry> ActiveHelpRequests
		{
			get { return activeHelpRequests; }
			set { activeHelpRequests = value; }
		}
		public List<SocialHelpManager.SocialHelpRequestEntry> CompletedHelpRequests
		{
			get { return completedHelpRequests; }
			set { completedHelpRequests = value; }
		}

		public StateMachine<VisitState> ActionStateMachine
		{
			get { return actionStateMachine; }
		}

		/// <summary>
		/// Appends four UI asset keys to the base list before loading.
		/// </summary>
		public override List<string> AssetKeysToLoad
		{
			get
			{
				List<string> assetKeys = base.AssetKeysToLoad;
				assetKeys.Add("UIBouncingArrow");
				assetKeys.Add("NarrativeSpeechBubble");
				assetKeys.Add("SocialCompetitionHelpUI");
				assetKeys.Add("SocialCompetitionToolTip");
				return assetKeys;
			}
		}

		protected override IEnumerable<string> GetModelAssetKeysToLoad(DataModel.WorldModel model)
		{
			// The Shindigs world assets are loaded with forceDefaultState false, so they match the
			// model's own state.
			return base.GetModelAssetKeysToLoad(model).Concat(KittyServices.Shindigs.GetWorldAssets(model, forceDefaultState: false));
		}

		private string returnWorldName;
		private IDictionary<string, object> state;
		private StateMachine<VisitState> actionStateMachine;

		/// <summary>
		/// Starts as an empty array so GetFriendabilityState can run before any list has been
		/// fetched.
		/// </summary>
		private ICollection<Contact> friends = new Contact[0];
		private Contact contact;

		private List<SocialHelpManager.SocialHelpRequestEntry> activeHelpRequests;
		private List<SocialHelpManager.SocialHelpRequestEntry> completedHelpRequests;

        /// <summary>
        /// Taken from the state data under "extraData"; it supplies the passed help request entries
        /// and the unlock flags.
        /// </summary>
        private Dictionary<string, object> extraData;

		private FriendLockboxSpawner lockboxSpawner;
	}
}
