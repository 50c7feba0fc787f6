/*
 * Game state for the player's own world. It loads the world's assets and brings up world-wide
 * managers and views. It owns the action state machine that runs player actions, along with a
 * queue of actions waiting to run, and it turns named state-machine events into action changes or
 * moves to other game states. The action state machine is created in OnLoaded and InitializeWorld
 * pushes the intro-prep action onto it, so InitializeWorld relies on OnLoaded having run. OnExit
 * and UnloadWorld tear down what OnEnter and InitializeWorld set up, and paired analytics flow
 * events time each loading phase.
 */
using System;
using System.Linq;
using gs.data;
using Kitty.Analytics;
using Kitty.Characters;
using Kitty.Command;
using Kitty.DataModel;
using Kitty.Events;
using Kitty.GameStates.World.Actions;
using Kitty.GameStates.World.UI;
using Kitty.GameStates.WorldViewer;
using Kitty.Managers;
using Kitty.Services;
using Kitty.Social;
using Kitty.UI.Popup;
using Kitty.Utils;
using Core;
using Core.Profiling;
using System.Collections.Generic;
using Kitty.GameStates.World.Lockboxes;

namespace Kitty.GameStates.World
{
	public class WorldState : WorldViewerState<WorldUI>
	{
		/// <summary>
		/// A pending action and its data; both fields are public and mutable so QueueAction can
		/// overwrite an entry in place.
		/// </summary>
		public class QueuedAction
		{
			public BaseAction Action;
			public PropertyContainer PropertyContainer;
			public QueuedAction(BaseAction action, PropertyContainer propertyContainer = null)
			{
				this.Action = action;
				this.PropertyContainer = propertyContainer;
			}
		}
		public const string EXIT_WORLD_EVENT = "exit_world_event";
		public const string ADD_PLACEABLE_EVENT = "add_placeable_event";
		public const string ADD_CAT_EVENT = "add_cat_event";
		public const string ADD_KITTEN_EVENT = "add_kitten_event";
		public const string TOGGLE_PROFILER_EVENT = "toggle_profiler_event";
		public const string ROTATE_PLACEABLE_EVENT = "rotate_placeable_event";
		public const string STORE_PLACEABLE_EVENT = "store_placeable_event";
		public const string CANCEL_PLACEABLE_EDIT_EVENT = "cancel_placeable_edit_event";
		public const string CONFIRM_PLACEABLE_EDIT_EVENT = "confirm_placeable_edit_event";
		public const string MANAGE_FEEDING_EVENT = "manage_feeding_event";
		public const string USE_DEBUG_CAMERA_EVENT = "use_debug_camera_event";
		public const int PRELOAD_BUNDLES_DELAY_SECONDS = 5;
		private ActionStateMachine actionStateMachine;
		/// <summary>
		/// Actions waiting to run, in order; the first entry is also inspected when the enter
		/// transition finishes, to decide whether to skip the intro.
		/// </summary>
		private LinkedList<QueuedAction> queuedActions = new LinkedList<QueuedAction>();
		private LocalPlayerLockboxSpawner lockboxSpawner;
		public override IDictionary<string, object> State
		{
			get
			{
				// Returns the "world" section of the saved game state.
				return Data.Get<IDictionary<string, object>>(KittyDataManager.State, "world");
			}
		}

		/// <summary>
		/// True from the end of OnEnter until the start of OnExit.
		/// </summary>
		public bool WorldInitialized { get; private set; }

		public ActionStateMachine ActionStateMachine
		{
			get
			{
				return this.actionStateMachine;
			}
		}

		public LinkedList<QueuedAction> QueuedActions
		{
			get
			{
				return this.queuedActions;
			}
		}

		public override void ResetContainer()
		{
			base.ResetContainer();
			// Closes the "worldoninit" timing that OnLoaded opens.
			AnalyticsManager.TrackEvent(new FlowItemLoadEndTracking("worldoninit"));
		}

		public override void OnLoad()
		{
			AnalyticsManager.TrackEvent(new FlowItemLoadStartTracking("world", -1.0));
			AnalyticsManager.TrackEvent(new FlowItemLoadStartTracking("worldassets", -1.0));
			// The world timer provider is switched to local state before loading and is cleared
			// again at the very end of OnExit.
			WorldTimerManager.Provider = WorldTimerManager.LocalStateProvider;
			base.OnLoad();
		}

		protected override void OnLoaded()
		{
			AnalyticsManager.TrackEvent(new FlowItemLoadEndTracking("worldassets"));
			SocialNotificationCenter.Instance.Init();
			base.OnLoaded();
			AnalyticsManager.TrackEvent(new FlowItemLoadStartTracking("worldoninit", -1.0));
			// Created after base loading finishes; InitializeWorld, HandleBackButton, QueueAction
			// and the event routing all use it.
			this.actionStateMachine = new ActionStateMachine(this);
		}

		public override void OnEnter()
		{
			AnalyticsManager.TrackEvent(new FlowItemLoadStartTracking("worldquest", -1.0));
			ToasterManager.Instance.Init();
			AchievementsManager.Begin();
			KittyQuestManager.Begin();
			KittyQuestManager.AddReplays();
			AnalyticsManager.TrackEvent(new FlowItemLoadEndTracking("worldquest"));
			base.OnEnter();
			KittyGameStateController.Instance.ToggleDebugMenu(true);
			AnalyticsManager.TrackEvent(new FlowItemLoadEndTracking("world"));
			AnalyticsManager.TrackEvent("APP_INIT_END", null);
			AnalyticsManager.Flush();
			if (!PlayerModel.Instance.IsInstall)
			{
				// Session data is tracked one second later, and only when PlayerModel does not
				// report an install.
				DelayedCallController.DelayCall(1f, new Action(SessionDataTracking.TrackSessionData), false);
			}
			IdleAction.HasEnteredTheWorld = true;
			Kitty.Utils.Environment.Instance.ResetFailedLoadCount();
			// Bundle preloading waits 5 seconds, matching PRELOAD_BUNDLES_DELAY_SECONDS; OnExit
			// cancels the call in case it has not fired yet.
			DelayedCallController.DelayCall(5f, new Action(PreloadRequiredAssetBundles), false);
			WorldInitialized = true;
		}

		public override void OnExit()
		{
			// Cleared before any teardown starts.
			WorldInitialized = false;
			DelayedCallController.CancelCall(new Action(PreloadRequiredAssetBundles));
			this.actionStateMachine.Dispose();
			KittyGameStateController.Instance.ToggleDebugMenu(false);
			KittyQuestManager.End();
			AchievementsManager.End();
			ToasterManager.Instance.Dispose();
			CustomerRelationshipManager.Dispose();
			// The spawner is also disposed in UnloadWorld; nulling it makes whichever of the two
			// runs second skip it.
			if (lockboxSpawner != null)
			{
				lockboxSpawner.Dispose();
				lockboxSpawner = null;
			}
			base.OnExit();
			// Cleared after base.OnExit, mirroring OnLoad, which sets it before base.OnLoad.
			WorldTimerManager.Provider = null;
		}

		public override void OnStateMachineEvent(string e, PropertyContainer data)
		{
			base.OnStateMachineEvent(e, data);
			string text = e;
			// The nested ifs compare e against one name at a time, like a switch; a null or
			// unrecognised name gets only the base handling.
			if (text != null)
			{
				// When the enter transition finishes, the first queued action is only peeked, not
				// removed. A command chain that asks to skip the intro pre-positions the camera
				// and goes straight to idle, while anything else, including an empty queue, starts
				// the intro. Both cases clear the stack.
				if (!(text == "EnterWorldStateTransition.TRANSITION_FINISHED_EVENT"))
				{
					if (!(text == "exit_world_event"))
					{
						if (!(text == "add_placeable_event"))
						{
							// Rotate, store, cancel and confirm placeable-edit events are
							// forwarded by name, without data, through the action state machine's
							// DispatchEvent.
							if (!(text == "rotate_placeable_event"))
							{
								if (!(text == "store_placeable_event"))
								{
									if (!(text == "cancel_placeable_edit_event"))
									{
										if (!(text == "confirm_placeable_edit_event"))
										{
											// Fire-and-forget popups are only queued, neither
											// unique nor run now, so they go after any earlier
											// queued actions.
											if (!(text == "OnShowFireAndForgetPopup"))
											{
												// Visiting happens only when SocialGate enables it.
												// The caller's data is reused for the Visit state
												// after it gains the return world name and the
												// help-unlock flags.
												if (!(text == "OnVisitWorld"))
												{
													// Showing a modal UI pushes ModalUiAction and hiding
													// it pops the top action, so a hide removes whatever
													// action is on top at that moment.
													if (!(text == "OnShowModalUI"))
													{
														if (!(text == "OnHideModalUI"))
														{
															// Focus is pushed on top of the current action,
															// using the IFocusHandler supplied under
															// "focusHandler".
															if (!(text == "OnGiveFocus"))
															{
																if (text == "OnManageFeeding")
																{
																	PropertyContainer propertyContainer = new PropertyContainer();
																	propertyContainer.Add("building", BuildingManager.FeedingBuilding);
																	// Feeding management targets
																	// BuildingManager.FeedingBuilding. When
																	// centerOnBuildingId is given it is passed on and
																	// camera focus is turned off; with no id,
																	// focusCameraOnBuilding is true.
																	string text2 = Data.Opt<string>(data, "centerOnBuildingId", null);
																	if (!string.IsNullOrEmpty(text2))
																	{
																		propertyContainer.Add("centerOnBuildingId", data.Get<string>("centerOnBuildingId"));
																	}
																	propertyContainer.Add("focusCameraOnBuilding", string.IsNullOrEmpty(text2));
																	this.actionStateMachine.HandleChangeAction(new ManageFeedingBuildingAction(), propertyContainer);
																}
															}
															else
															{
																this.actionStateMachine.PushState(new FocusAction(data.Get<IFocusHandler>("focusHandler")), null);
															}
														}
														else
														{
															this.actionStateMachine.PopState();
														}
													}
													else
													{
														this.actionStateMachine.PushState(new ModalUiAction(), null);
													}
												}
												else if (SocialGate.VisitingFeatureEnabled)
												{
													GlobalEventDispatcher.DispatchEvent("ON_VISIT", null);
													data.Add("returnWorldName", this.WorldName);
													// The keys become
													// "social-help-unlocked-untimed-order" and
													// "social-help-unlocked-timed-order", each holding
													// the SocialHelpManager.CanHelp result for that
													// order type.
													string key = string.Format("social-help-unlocked-{0}", "untimed-order");
													string key2 = string.Format("social-help-unlocked-{0}", "timed-order");
													Dictionary<string, object> dictionary = Data.Opt<Dictionary<string, object>>(data, "extraData", null);
													if (dictionary == null)
													{
														dictionary = new Dictionary<string, object>
														{
															{
																key,
																SocialHelpManager.CanHelp("untimed-order")
															},
															{
																key2,
																SocialHelpManager.CanHelp("timed-order")
															}
														};
														Data.Set<Dictionary<string, object>>(data, "extraData", dictionary);
													}
													else
													{
														// An existing extraData must not already hold these
														// keys, because Dictionary.Add throws on a
														// duplicate.
														dictionary.Add(key, SocialHelpManager.CanHelp("untimed-order"));
														dictionary.Add(key2, SocialHelpManager.CanHelp("timed-order"));
													}
													this.controller.ChangeState("Visit", data, false);
												}
											}
											else
											{
												this.QueueAction(new ShowFireAndForgetPopupAction(), data, false, false);
											}
										}
										else
										{
											this.actionStateMachine.DispatchEvent("confirm_placeable_edit_event", null);
										}
									}
									else
									{
										this.actionStateMachine.DispatchEvent("cancel_placeable_edit_event", null);
									}
								}
								else
								{
									this.actionStateMachine.DispatchEvent("store_placeable_event", null);
								}
							}
							else
							{
								this.actionStateMachine.DispatchEvent("rotate_placeable_event", null);
							}
						}
						else
						{
							this.actionStateMachine.PushState(new AddPlaceableAction(), data);
						}
					}
					else
					{
						// Leaving the world moves the game state controller to Landing.
						this.controller.ChangeState("Landing", null, false);
					}
				}
				else if (this.queuedActions.First != null && this.queuedActions.First.Value.Action is CommandChainExecutionAction)
				{
					if (CommandChainExecutionAction.ShouldSkipIntro(this.queuedActions.First.Value.PropertyContainer))
					{
						SkipIntroCommand.TryPrePositionCamera(this.queuedActions.First.Value.PropertyContainer);
						this.actionStateMachine.ChangeState(new IdleAction(), null, true);
					}
					else
					{
						this.actionStateMachine.ChangeState(new IntroAction(), null, true);
					}
				}
				else
				{
					this.actionStateMachine.ChangeState(new IntroAction(), null, true);
				}
			}
		}

		/// <summary>
		/// Adds world UI, particle, toaster and social panel keys to the base list. It then adds
		/// the preload assets for the characters saved under "world.characters", passing an empty
		/// object when none are saved.
		/// </summary>
		public override List<string> AssetKeysToLoad
		{
			get
			{
				List<string> assetKeysToLoad = base.AssetKeysToLoad;
				assetKeysToLoad.Add("FTUEHandWidget");
				assetKeysToLoad.Add("FTUEVideoPopup");
				assetKeysToLoad.Add("CellMarker");
				assetKeysToLoad.Add("UIBouncingArrow");
				assetKeysToLoad.Add("NarrativeSpeechBubble");
				assetKeysToLoad.Add("FireworksParticleSystem");
				assetKeysToLoad.Add("HeartBurstParticleSystem");
				assetKeysToLoad.Add("CharacterPoofParticleSystem");
				assetKeysToLoad.Add("productionbuildingmenu");
				assetKeysToLoad.Add("animalproductionbuildingmenu");
				assetKeysToLoad.Add("debrisbuildingmenu");
				assetKeysToLoad.Add("FarmBuildingUI");
				assetKeysToLoad.Add("TimedOrdersWorldUI");
				assetKeysToLoad.Add("FishingShopUI");
				assetKeysToLoad.Add("HarvestableTreeBuildingUI");
				assetKeysToLoad.Add("BuildingSwipeMenu");
				assetKeysToLoad.Add("QuestToaster");
				assetKeysToLoad.Add("AchievementToaster");
				assetKeysToLoad.Add("SocialHelpCompleteToaster");
				assetKeysToLoad.Add("DailyQuestToaster");
				assetKeysToLoad.AddRange(ClanContentVH.AssetIds);
				assetKeysToLoad.Add("ClanChatUI");
				assetKeysToLoad.Add("SocialCompetitionContainer");
				assetKeysToLoad.Add("SocialCompetition_TasksPanel");
				assetKeysToLoad.Add("InstantCompleteTimerWidget");
				assetKeysToLoad.Add("a0264a09d888449a7b4468458d56f67c");
				assetKeysToLoad.Add("e2413ace7eddfa1428c9d6f24202eec9");
				assetKeysToLoad.Add("fb13bb1e9c3f24788af0e2ef2c8793a9");
				assetKeysToLoad.Add("RegionUnlockUI");
				assetKeysToLoad.Add("GlobalLoadingUI");
				assetKeysToLoad.Add(QuestLogView.ASSET_ID);
				assetKeysToLoad.Add(QuestDetailsView.ASSET_ID);
				assetKeysToLoad.Add("PlaceableShop");
				assetKeysToLoad.Add("editplaceablemenu");
				assetKeysToLoad.Add("FarmPlotStatusTooltip");
				assetKeysToLoad.Add(NewOrderSystemLoadingPanel.ASSET_ID);
				assetKeysToLoad.Add("BarkTechToolTip");
				IDictionary<string, object> oSD = Data.GetOSD<IDictionary<string, object>>(KittyDataManager.State, "world.characters", (Dictionary<string, object>)Data.Obj());
				assetKeysToLoad.AddRange(CharacterManager.GetPreloadCharacterAssets(oSD));
				return assetKeysToLoad;
			}
		}

		protected override IEnumerable<string> GetModelAssetKeysToLoad(WorldModel model)
		{
			// Appends the world assets that KittyServices.Shindigs reports for this model to the
			// base model keys.
			return base.GetModelAssetKeysToLoad(model).Concat(KittyServices.Shindigs.GetWorldAssets(model, true));
		}

		/// <summary>
		/// With enforceUniqueAction, the first queued entry whose action has the same runtime type
		/// is overwritten in place and keeps its position; otherwise the new entry goes to the end.
		/// For example, queuing a unique X2 onto [X1, Y] gives [X2, Y], not [X1, Y, X2]. With
		/// tryRunNow, the queue is run at once only when the current action is IdleAction;
		/// otherwise the entry stays queued.
		/// </summary>
		public void QueueAction(BaseAction action, PropertyContainer propertyContainer, bool enforceUniqueAction = false, bool tryRunNow = false)
		{
			QueuedAction queuedAction = new QueuedAction(action, propertyContainer);
			QueuedAction queuedAction2 = null;
			if (enforceUniqueAction)
			{
				foreach (QueuedAction current in this.queuedActions)
				{
					if (queuedAction.Action.GetType() == current.Action.GetType())
					{
						queuedAction2 = current;
						break;
					}
				}
			}
			if (queuedAction2 != null)
			{
				queuedAction2.Action = queuedAction.Action;
				queuedAction2.PropertyContainer = queuedAction.PropertyContainer;
			}
			else
			{
				this.queuedActions.AddLast(queuedAction);
			}
			if (tryRunNow && this.actionStateMachine.CurrentState is IdleAction)
			{
				(this.actionStateMachine.CurrentState as IdleAction).TryRunQueuedActions();
			}
		}

		/// <summary>
		/// An unhandled back press asks for confirmation through a two-button generic popup whose
		/// callback calls Application.Quit. The method returns true either way, so the back press
		/// is always consumed here.
		/// </summary>
		public override bool HandleBackButton()
		{
			if (!this.actionStateMachine.HandleBackButton())
			{
				PopupManager.Queue.Push("generic", delegate(BasePopup popup)
				{
					UnityEngine.Application.Quit();
				}, null, new PropertyContainer(new object[]
				{
					"numButtons",
					2,
					"titleText",
					LocalizationUtils.Get("quit-confirm-title"),
					"bodyText",
					LocalizationUtils.Get("quit-confirm-body"),
					"button1Text",
					LocalizationUtils.Get("cta-yes"),
					"button2Text",
					LocalizationUtils.Get("cta-no")
				}), string.Empty);
			}
			return true;
		}

		protected override void InitializeWorld()
		{
			// The work is bracketed by profiler samples and SessionProfiler.End. The
			// StatePatrolTool runs once before world init with the world model and once after all
			// views are loaded.
			SessionProfiler.RecordSample(string.Empty);
			AnalyticsManager.TrackEvent(new FlowItemLoadStartTracking("initworld", -1.0));
			WorldModel registeredWorld = WorldManager.GetRegisteredWorld(this.worldInstanceId);
			StatePatrolToolManager.Instance.StateData = registeredWorld.State;
			StatePatrolToolManager.Instance.Run(StatePatrolToolCommandDef.RunLocations.BeforeWorldInit, new Dictionary<string, object>
			{
				{
					"world-model",
					registeredWorld
				}
			});
			NotificationManager.Instance.LoadView();
			PlaceableSpawnerManager.LoadView();
			SocialHelpManager.LoadView();
			// Notification, spawner and social help views load before base world init; the daily
			// quest view, lockbox spawner and Shindigs view load after it because they take
			// base.World.
			base.InitializeWorld();
			DailyQuestManager.LoadView(base.World);
			lockboxSpawner = new LocalPlayerLockboxSpawner(LockboxManager.WorldLockboxModel, base.World, base.World.GetAllGrids());
			lockboxSpawner.Init();
			KittyServices.Shindigs.LoadView(base.World, true);
			StatePatrolToolManager.Instance.Run(StatePatrolToolCommandDef.RunLocations.AfterWorldInit, null);
			PlayerModel.Instance.UpdateAttributes();
			// Pushing IntroPrepAction needs the state machine created in OnLoaded.
			this.actionStateMachine.PushState(new IntroPrepAction(), null);
			AnalyticsManager.TrackEvent(new FlowItemLoadEndTracking("initworld"));
			SessionProfiler.RecordSample(string.Empty);
			SessionProfiler.End();
		}

		protected override void UnloadWorld()
		{
			// Disposes the social notification center set up in OnLoaded and the lockbox spawner
			// if it is still present, runs the base unload, then unloads the views that
			// InitializeWorld loaded.
			SocialNotificationCenter.Instance.Dispose();
			if (lockboxSpawner != null)
			{
				lockboxSpawner.Dispose();
				lockboxSpawner = null;
			}
			base.UnloadWorld();
			PlaceableSpawnerManager.UnloadView();
			NotificationManager.Instance.UnloadView();
			DailyQuestManager.UnloadView();
		}

		private void PreloadRequiredAssetBundles()
		{
			AssetBundleUtils.PreloadRequiredAssetBundles(null, null, false);
		}
	}
}
