/*
 * Runs one seasonal event in the world. It is a ScriptableObject asset whose inspector fields name
 * the world asset, its marker, the gating rules, the prize track, the orders, the characters and
 * the audio. Init builds the def and model from config and saved state, so it must run before
 * LoadView, Tick or any tap, because those read the model. LoadView instantiates the world asset
 * under its marker, wires its touch points and spawns characters, and UnloadView reverses all of
 * that. Each Tick refreshes the status label and, for eligible players, runs the command phase. A
 * tap either shows a floating message or pushes the event menu, depending on the phase and the
 * player's eligibility.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.AssetManager;
using Kitty.GameStates.World.Actions;
using Kitty.Characters;
using Kitty.GameStates.World;
using Kitty.GameStates;
using Kitty.DataModel;
using Kitty.Shindigs.Common.WorldAsset;
using Kitty.Shindigs.Common.UI;
using Kitty.Shindigs.Common.Commands;
using Kitty.Managers;
using Kitty.Shindigs.Common.PrizeTrack;
using gs;
using Kitty.Shindigs.Common.Orders;
using Kitty.Shindigs.Common.Characters;
using Kitty.Shindigs.Common.UserGating;
using Kitty.Shindigs.Custom.Christmas2017.WorldAsset;
using Kitty.Orders;
using Kitty.Services;
using Kitty.UI;
using Kitty.Utils;
using Kitty.ScrollGame;

namespace Kitty.Shindigs.Custom.Christmas2017
{
	/// <summary>
	/// The menu attribute lets this controller be created as an asset in the editor, where its
	/// serialized fields are filled in.
	/// </summary>
	[CreateAssetMenu(fileName = "Christmas2017Controller", menuName = "Shindigs/Custom/Christmas2017/Controller")]
	public class Christmas2017Controller : ScriptableObject, IShindigController, IDisposable
	{
		private static gs.log.Logger logger = LoggerFactory.GetLogger<Christmas2017Controller>();

		/// <summary>
		/// Each of these two ids is used twice: by the tap messages and by the world status label.
		/// </summary>
		private const string EVENT_ENDED_LOC_ID = "Event_Christmas17_EventOverPopup_Header";
		private const string EVENT_COMING_LOC_ID = "Event_Christmas17_EventOverPopup_b2";

		[SerializeField]
		private string worldAssetId;

		[SerializeField]
		private string worldAssetMarkerId;

		[SerializeField]
		private string uiContainerAssetId;

		[SerializeField]
		private ShindigsCommandDef commandDef;

		/// <summary>
		/// These gating rules are read both by UserIsEligible and by ShowTouchPointGatingBark.
		/// </summary>
		[SerializeField]
		private ShindigsUserGatingDef gatingDef;

		[SerializeField]
		private PrizeTrackDef prizeTrackDef;

		[SerializeField]
		private ShindigOrdersDef shindigOrdersDef;

		[SerializeField]
		private ShindigsCharactersDef charactersDef;

		/// <summary>
		/// This data is parsed as JSON only when the active orders service is a
		/// PreGeneratedOrderProvider.
		/// </summary>
		[SerializeField]
		private TextAsset preGeneratedOrdersData;

		[SerializeField]
		private string energyItemId;

		[SerializeField]
		private Kitty.Shindigs.Common.Audio.ShindigsAudioDef[] audioDefs;

		private ShindigWorldAsset worldAsset;

		private ShindigWorldStatusLabel worldStatusLabel;


		/// <summary>
		/// One load id is added per LoadView call, and each is recorded even before its callback
		/// runs. UnloadView unloads every recorded id and then clears the list.
		/// </summary>
		private List<int> worldAssetLoadIds = new List<int>();

		/// <summary>
		/// These are the characters spawned in the load callback, kept so UnloadView can destroy
		/// each of them.
		/// </summary>
		private List<string> activeCharacterIds = new List<string>();

		private ShindigDateRange dateRange;

		private Christmas2017Def def;

		private Christmas2017Model model;
		/// <summary>
		/// This is null before Init and after Dispose.
		/// </summary>
		public DataModel.BaseModel Model { get { return model; } }

		[SerializeField]
		private float worldIntroCameraDistance = 0.6f;

		/// <summary>
		/// The pause subscription is removed first so the proxy no longer calls into a disposed
		/// controller.
		/// </summary>
		public void Dispose()
		{
			MonoBehaviourProxy.Instance.ApplicationPauseEvent -= OnApplicationPause;

			def.SafeDispose();
			def = null;

			model.SafeDispose();
			model = null;
		}

		/// <summary>
		/// Every other member that reads def or model depends on this call. The pause handler is
		/// hooked only after the model exists.
		/// </summary>
		public void Init(ShindigDateRange dateRange, IDictionary<string, object> config, IDictionary<string, object> state)
		{
			this.dateRange = dateRange;

			def = new Christmas2017Def
			(
				config,
				prizeTrackDef,
				energyItemId
			);

			model = new Christmas2017Model
			(
				config,
				state,
				commandDef,
				prizeTrackDef,
				shindigOrdersDef,
				energyItemId
			);

			MonoBehaviourProxy.Instance.ApplicationPauseEvent += OnApplicationPause;
		}

		/// <summary>
		/// The view is ignored: the result is always a one-element list holding worldAssetId.
		/// </summary>
		public IEnumerable<string> GetWorldAssets(WorldViewParams view)
		{
			List<string> assets = new List<string>();
			assets.Add(worldAssetId);

			return assets;
		}

		/// <summary>
		/// The pre-generated orders are fed to the provider before the world asset load is
		/// requested. Everything after the load happens inside the callback, whenever the asset
		/// manager completes it.
		/// </summary>
		public void LoadView(WorldViewParams view)
		{
			var pregenOrdersProvider = KittyServices.Orders as PreGeneratedOrderProvider;
			if (pregenOrdersProvider != null && preGeneratedOrdersData != null)
			{
				pregenOrdersProvider.Initialize(gs.data.JSON.Parse(preGeneratedOrdersData.text));
			}

			var loadProxy = AssetManager.Instance.LoadAssetAsync(
				worldAssetId,
				(result) => {
					// The load result itself is unused; the instance comes from TryInstantiate on
					// the same id.
					if (!string.IsNullOrEmpty(worldAssetMarkerId))
					{
						var worldAssetMarker = MarkerParser.Parse(WorldManager.CurrentWorld, worldAssetMarkerId);
						if (worldAssetMarker != null)
						{
							GameObject obj = null;
							if (AssetManager.Instance.TryInstantiate<GameObject>(worldAssetId, out obj))
							{
								worldAsset = obj.GetComponent<ShindigWorldAsset>();
								// Passing false keeps the prefab's local values, and zeroing
								// localPosition then puts the asset exactly at the marker's
								// origin.
								worldAsset.transform.SetParent (worldAssetMarker.Transform, false);
								worldAsset.transform.localPosition = Vector3.zero;
								// Unity appends "(Clone)" to instantiated names, so it is stripped
								// here to restore the prefab's name.
								worldAsset.name = worldAsset.name.Replace("(Clone)", string.Empty);

								// The asset must get the orders model before the tap handler is
								// attached, because Init is what collects the touch points it
								// forwards.
								worldAsset.Init(this.model.OrdersModel);
								this.worldAsset.TouchPointTapped += OnTouchPointTapped;

								// The asset is a child of the marker, so an inactive marker would
								// keep it hidden.
								if (!worldAssetMarker.Transform.gameObject.activeSelf)
								{
									worldAssetMarker.Transform.gameObject.SetActive(true);
								}

								// If no label exists under the asset, the field stays null and
								// UpdateStatusLabel does nothing.
								this.worldStatusLabel = obj.transform.GetComponentInChildren<ShindigWorldStatusLabel>();


								if (this.charactersDef != null)
								{
									foreach (var characterDef in this.charactersDef.CharacterDefs)
									{
										// Each character is placed at its configured marker in its
										// initial state. Its id is recorded for UnloadView.
										var characterProperties = new Dictionary<string, object>
										{
											{ "marker", characterDef.MarkerId },
											{ "state", characterDef.InitialState },
										};

										CharacterManager.CreateCharacterInstance(characterDef.CharacterId, characterProperties);
										this.activeCharacterIds.Add(characterDef.CharacterId);
									}
								}
							}
							else
							{
								logger.Error("Failed to instantiate world asset with asset id {0}!", worldAssetId);
							}
						}
						else
						{
							logger.Error("Failed to find a marker with id {0}!", worldAssetMarkerId);
						}
					}
					else
					{
						logger.Error("World Asset Marker Id is null or empty!");
					}
				},
				null,
				false
			);
			this.worldAssetLoadIds.Add(loadProxy.LoadId);
		}

		/// <summary>
		/// The tap handler is detached before disposing and destroying the asset. Then every
		/// pending or finished load is released and the spawned characters are destroyed.
		/// </summary>
		public void UnloadView()
		{
			if (this.worldAsset != null)
			{
				this.worldAsset.TouchPointTapped -= OnTouchPointTapped;

				this.worldAsset.SafeDispose();
				GameObject.Destroy(this.worldAsset.gameObject);
			}
			this.worldAsset = null;

			foreach (var assetLoadId in this.worldAssetLoadIds)
			{
				AssetManager.Instance.UnloadAssets(assetLoadId);
			}
			this.worldAssetLoadIds.Clear();

			foreach (var characterId in this.activeCharacterIds) {
				CharacterManager.DestroyCharacter(characterId);
			}
			this.activeCharacterIds.Clear();
		}

		/// <summary>
		/// The label is updated for everyone, but the command phase runs only for eligible players
		/// and is told whether all prizes are collected.
		/// </summary>
		public void Tick(DateTime now, float deltaTime, ShindigDateRange.Phase phase)
		{
			UpdateStatusLabel(now, deltaTime, phase);

			if (!this.UserIsEligible)
			{
				return;
			}

			model.CommandModel.TryRunPhase(phase, model.PrizeTrackModel.HasCollectedAllPrizes);
		}

		/// <summary>
		/// The phase here comes from server time rather than a Tick argument. Inactive ignores the
		/// tap, Preparing and Completing show a message, and only Active goes on to the gating
		/// check and the menu.
		/// </summary>
		private void OnTouchPointTapped(object sender, System.EventArgs e)
		{
			if (sender != null && sender is ShindigTouchPoint)
			{
				var touchPoint = sender as ShindigTouchPoint;

				var phase = this.dateRange.GetPhase(ServerTimestampManager.Now);

				switch (phase)
				{
					case ShindigDateRange.Phase.Inactive:
						return;

					case ShindigDateRange.Phase.Preparing:
						ShowTouchPointPrepareBark(touchPoint);
						return;

					case ShindigDateRange.Phase.Active:
						break;

					case ShindigDateRange.Phase.Completing:
						ShowTouchPointCompletedBark(touchPoint);
						return;
				}

				if (!UserIsEligible)
				{
					ShowTouchPointGatingBark(touchPoint);
					return;
				}

				// The tab index is chosen by touch point type: orders 0, mini game 1, prize track
				// 2. Any other touch point gets no default-tab entry. The menu receives the same
				// def, model and date range this controller holds.
				var properties = new Core.PropertyContainer();
				if (sender is OrdersTouchPoint) {
					properties.Add("default-tab", 0);
				} else if (sender is MiniGameTouchPoint) {
					properties.Add("default-tab", 1);
				} else if (sender is PrizeTrackTouchPoint) {
					properties.Add("default-tab", 2);
				}
				properties.Add("asset-id", "Event_Christmas17_Container");
				properties.Add("def", this.def);
				properties.Add("model", this.model);
				properties.Add("date-range", this.dateRange);

				var showMenuAction = new ShowMenuAction();
				showMenuAction.DestroyOnSuspend = true;

				// The menu is pushed only while the game is in WorldState; in any other state the
				// tap has no effect.
				if (KittyGameStateController.Instance.CurrentState is WorldState)
				{
					(KittyGameStateController.Instance.CurrentState as WorldState).ActionStateMachine.PushState(showMenuAction, properties);
				}
			}
		}

		public void ShowTouchPointPrepareBark(ShindigTouchPoint touchPoint)
		{
			ShowTouchPointBark(
				touchPoint,
				InvalidActionType.ShindigComingSoon,
				LocalizationUtils.Get(EVENT_COMING_LOC_ID)
			);
		}

		public void ShowTouchPointCompletedBark(ShindigTouchPoint touchPoint)
		{
			ShowTouchPointBark(
				touchPoint,
				InvalidActionType.ShindigEnded,
				LocalizationUtils.Get(EVENT_ENDED_LOC_ID)
			);
		}

		/// <summary>
		/// The quest rule is tested before the level rule. For example, with level 10 required,
		/// player level 8 and the quest satisfied, the text is "unlocks-at-level" with {LEVEL}
		/// replaced by "10". An eligible player gets no message.
		/// </summary>
		public void ShowTouchPointGatingBark(ShindigTouchPoint touchPoint)
		{
			if (!string.IsNullOrEmpty(gatingDef.QuestId) && KittyQuestManager.GetQuestState(gatingDef.QuestId) < gatingDef.QuestState)
			{
				ShowTouchPointBark(
					touchPoint,
					InvalidActionType.QuestLocked,
					LocalizationUtils.Get("bark-tech-complete-more-quests")
				);
			}
			else if (PlayerModel.Instance.Level < gatingDef.Level)
			{
				ShowTouchPointBark(
					touchPoint,
					InvalidActionType.QuestLocked,
					LocalizationUtils.Get("unlocks-at-level", new Dictionary<string,string>{ { "{LEVEL}", gatingDef.Level.ToString() } })
				);
			}
		}

		/// <summary>
		/// The floating message is anchored at the touch point's world position.
		/// </summary>
		private void ShowTouchPointBark(ShindigTouchPoint touchPoint, InvalidActionType actionType, string localizedText)
		{
			WorldUI.Instance.InvalidActionManager.ShowInvalidAction(
				new InvalidActionParams()
				{
					Type = actionType,
					WorldAnchor = new Vector3?(touchPoint.transform.position),
					FloatingText = localizedText
				}
			);
		}

		/// <summary>
		/// Updates the status text on the world UI.
		/// </summary>
		/// <param name="now">Time now.</param>
		/// <param name="deltaTime">Delta time.</param>
		/// <param name="phase">The current phase.</param>
		private void UpdateStatusLabel(DateTime now, float deltaTime, ShindigDateRange.Phase phase)
		{
			// A label destroyed with the world asset also compares equal to null under Unity's
			// overloaded ==, so this returns after UnloadView.
			if (this.worldStatusLabel == null)
			{
				return;
			}

			switch (phase)
			{
				case ShindigDateRange.Phase.Inactive:
					this.worldStatusLabel.SetStatusText(string.Empty);
					break;

				case ShindigDateRange.Phase.Preparing:
					this.worldStatusLabel.SetStatusText(LocalizationUtils.Get(EVENT_COMING_LOC_ID));
					break;

				case ShindigDateRange.Phase.Active:
					// The active phase shows a countdown to ActiveEndDate, clamped at zero. For
					// example, an end of 12:00 with now at 11:30 passes 30 minutes to TimerString.
					// At zero the label is not updated and keeps its previous text.
					var timeRemaining = new TimeSpan((this.dateRange.ActiveEndDate - now).Ticks);
					if (timeRemaining < TimeSpan.Zero)
					{
						timeRemaining = TimeSpan.Zero;
					}

					if (timeRemaining.Ticks > 0)
					{
						this.worldStatusLabel.SetStatusText(RichTextUtils.TimerString(timeRemaining));
					}
					break;

				case ShindigDateRange.Phase.Completing:
					this.worldStatusLabel.SetStatusText(LocalizationUtils.Get(EVENT_ENDED_LOC_ID));
					break;
			}
		}

		/// <summary>
		/// All earned prize-track rewards are claimed whenever the application pauses. The null
		/// checks cover a model that is missing.
		/// </summary>
		private void OnApplicationPause()
		{
			if (model != null && model.PrizeTrackModel != null)
			{
				model.PrizeTrackModel.ClaimAllEarnedRewards();
			}
		}

		/// <summary>
		/// This is the exact negation of the two rules in ShowTouchPointGatingBark. For example,
		/// with gating level 0 and an empty quest id, every player is eligible.
		/// </summary>
		public bool UserIsEligible
		{
			get
			{
				return
					PlayerModel.Instance.Level >= gatingDef.Level &&
					(string.IsNullOrEmpty(gatingDef.QuestId) ||
						(KittyQuestManager.GetQuestState(gatingDef.QuestId) >= gatingDef.QuestState)
					);
			}
		}

		public bool UserHasCompletedAllGoals { get { return model.PrizeTrackModel.HasCollectedAllPrizes; } }

		/// <summary>
		/// The marker is re-parsed on every read. The result is null when the id is empty or no
		/// marker matches.
		/// </summary>
		public Transform WorldMarkerTransform
		{
			get
			{
				if (string.IsNullOrEmpty(worldAssetMarkerId))
				{
					return null;
				}

				var worldAssetMarker = MarkerParser.Parse(WorldManager.CurrentWorld, worldAssetMarkerId);
				if (worldAssetMarker != null)
				{
					return worldAssetMarker.Transform;
				}

				return null;
			}
		}

		public float WorldIntroCameraDistance { get { return this.worldIntroCameraDistance; } }

		public Kitty.Shindigs.Common.PrizeTrack.PrizeTrackDef PrizeTrackDef
		{
			get { return this.prizeTrackDef; }
		}

		public Kitty.Shindigs.Common.Audio.ShindigsAudioDef[] AudioDefs
		{
			get { return audioDefs; }
		}
	}
}
