namespace Kitty.GameStates.World
{
	using UnityEngine;
	using gs;
	using gs.log;
	using Core;
	using Core.AssetManager;
	using DataModel;
	using Managers;
	using Actions;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

    /// <summary>
    /// A QuestLog displaying the progress of the current epic quest and sub quests
    /// </summary>
    public class QuestLogView : MonoBehaviour
    {
		public static readonly string ASSET_ID = "QuestLogView";

		public UIWidget Widget { get { return widget; } }
		public QuestDetailsView QuestDetailsView { get { return questDetailsView; } }

		private bool disabled = false;
		private gs.log.Logger logger = LoggerFactory.GetLogger<QuestLogView>();
		private ActiveEpicQuestModel activeEpicQuestModel;
		private string currentActiveEpicQuestId = null;

		[SerializeField]
		private QuestLogEpicQuestView epicQuestView;

		[SerializeField]
		private QuestLogSubQuestChainContainerView subQuestChainsContainerView;

		[SerializeField]
		private UIWidget widget;

		/// <summary>
		/// Starts true, so TryShow does nothing until a Hide has run.
		/// </summary>
		private bool isActive = true;
		private bool updateQuestChainViews = false;
		private bool subQuestChainsUpdating = false;
		private bool currentActiveEpicQuestStarted = true;

		[SerializeField]
		private float tweenInOutTime = 0.2f;

		private Collider[] disabledColliders = null;
		private Dictionary<Collider, bool> changedColliders = new Dictionary<Collider, bool>();

		private QuestDetailsView questDetailsView = null;
		private QuestDetailsAction currentQuestDetailsAction = null;

		/// <summary>
		/// Called once to build the container
		/// </summary>
		public void Init()
		{
			ResetAndUpdateAnchors();
			KittyQuestManager.OnBegin += OnQuestManagerBegin;
		}

		private void OnQuestManagerBegin()
		{
			// Unsubscribes itself so the setup runs only once. Dispose also unsubscribes in case
			// this never fired.
			KittyQuestManager.OnBegin -= OnQuestManagerBegin;

			activeEpicQuestModel = KittyQuestManager.GetActiveEpicQuestModel();
			activeEpicQuestModel.OnUpdate += OnModelUpdate;

			epicQuestView.Init(this);
			subQuestChainsContainerView.Init(activeEpicQuestModel, this);

			questDetailsView = AssetManager.Instance.Instantiate<GameObject>(QuestDetailsView.ASSET_ID)
				.GetComponent<QuestDetailsView>();

			questDetailsView.transform.SetParent(subQuestChainsContainerView.transform, false);
			// Places the details view at the log's right edge, half the background height down.
			// For a 300-wide log and a 400-high background, that is (300, -200).
			questDetailsView.transform.localPosition = new Vector3(Widget.width, -subQuestChainsContainerView.BackgroundWidget.height * 0.5f);
			questDetailsView.Init();

			if (activeEpicQuestModel.EpicQuestModel != null)
			{
				if (!activeEpicQuestModel.EpicQuestModel.Def.Visible)
				{
					Hide(true);
				}
				else
				{
					// Relies on the DataEntityState ordering: a state above AVAILABLE means the
					// quest has started, so its chains are shown at once.
					InitEpicQuest(activeEpicQuestModel.EpicQuestModel.State > DataEntityState.AVAILABLE);
				}
			}
		}

		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		public void Dispose()
		{
			KittyQuestManager.OnBegin -= OnQuestManagerBegin;

			if (epicQuestView != null)
			{
				epicQuestView.Dispose();
				epicQuestView = null;
			}

			if (subQuestChainsContainerView != null)
			{
				subQuestChainsContainerView.Dispose();
				subQuestChainsContainerView = null;
			}

			if (activeEpicQuestModel != null)
			{
				// Unsubscribed before the model is disposed, so OnModelUpdate does not run during
				// disposal.
				activeEpicQuestModel.OnUpdate -= OnModelUpdate;
				activeEpicQuestModel.Dispose();
				activeEpicQuestModel = null;
			}

			if (questDetailsView != null)
			{
				questDetailsView.Dispose();
				Object.Destroy(questDetailsView.gameObject);
				questDetailsView = null;
			}

			updateQuestChainViews = false;
			// updateQuestChainViews is cleared so that LateUpdate does not start another update
			// after the coroutines are stopped.
			StopAllCoroutines();
		}

		private void InitEpicQuest(bool show = false)
		{
			if (activeEpicQuestModel.EpicQuestModel == null ||
				!activeEpicQuestModel.EpicQuestModel.Def.Visible)
			{
				Hide();
				return;
			}

			// Update the epic quest view
			epicQuestView.UpdateView(activeEpicQuestModel.EpicQuestModel);

			// Create subquest views if they don't exist
			subQuestChainsContainerView.CreateSubquestChainViews(show);

			currentActiveEpicQuestStarted = show;

			// Enable the epic quest button
			epicQuestView.EnableButton(true);
		}

		/// <summary>
		/// Plays the animations to show the epic quest beginning.
		/// </summary>
		private void BeginEpicQuest(bool updateViewImmediately)
		{
			if (activeEpicQuestModel.EpicQuestModel == null ||
				!activeEpicQuestModel.EpicQuestModel.Def.Visible)
			{
				Hide();
				return;
			}

			// Update the epic quest view
			epicQuestView.UpdateView(activeEpicQuestModel.EpicQuestModel);

			// Don't show a new epic quest if the epic quest hasn't been started
			if(activeEpicQuestModel.EpicQuestModel.State == DataEntityState.IN_PROGRESS)
			{
				currentActiveEpicQuestStarted = true;

				if(updateViewImmediately)
				{
					// Show all of the subquest chains
					foreach(var subQuestChainView in subQuestChainsContainerView.ActiveSubQuestChainViews)
					{
						subQuestChainView.gameObject.SetActive(true);
					}

					// Size the background
					subQuestChainsContainerView.SizeBackgroundToUILayoutHeight();
				}
				else
				{
					// Start the epic quest logic
					StartCoroutine(ShowNewEpicQuestView());
				}
			}
			else
			{
				subQuestChainsContainerView.ResizeBackground(0);
			}
		}

		/// <summary>
		/// Resets the size of the widget and updates the anchors.
		/// </summary>
		public void ResetAndUpdateAnchors()
		{
			if (widget == null)
			{
				return;
			}

			Transform anchor = transform.parent;
			if (anchor != null)
			{
				UIWidget anchorWidget = anchor.GetComponent<UIWidget>();
				if (anchorWidget != null)
				{
					anchorWidget.ResetAndUpdateAnchors();
					widget.width = anchorWidget.width;
					widget.height = anchorWidget.height;
				}
			}
		}

		// Late update so positions are applied to all sub quests
		private void LateUpdate()
		{
			// subQuestChainsUpdating stops a second update coroutine from starting while one is
			// still yielding. Several model updates in one frame lead to a single refresh here.
			if (isActive && updateQuestChainViews && !subQuestChainsUpdating)
			{
				epicQuestView.UpdateView(activeEpicQuestModel.EpicQuestModel);
				StartCoroutine(UpdateSubQuestChainViews(null));
			}
		}

		public void OnShowQuestDetails(string questId)
		{
			ShowQuestDetails(questId);
		}

		public QuestDetailsView ShowQuestDetails(string questId, System.Action<string, bool> completeCallback = null)
		{
			// This must be called while a WorldState is current; otherwise state is null and
			// HandleChangeAction below throws.
			var state = KittyGameStateController.Instance.CurrentState as WorldState;

			subQuestChainsContainerView.DeselectSubQuests();

			// If the same quest's details are already open, no new action is started. The callback
			// is chained onto that action and fires when it closes.
			if (currentQuestDetailsAction != null && currentQuestDetailsAction.QuestId == questId)
			{
				if (completeCallback != null)
				{
					currentQuestDetailsAction.ClosingEvent += completeCallback;
				}

				return questDetailsView;
			}

			subQuestChainsContainerView.SelectQuest(questId);

			currentQuestDetailsAction = new QuestDetailsAction();
			// Subscribed before the caller's callback, so this view's own close handling runs
			// first.
			currentQuestDetailsAction.ClosingEvent += OnClosingQuestDetailsView;

			if (completeCallback != null)
			{
				currentQuestDetailsAction.ClosingEvent += completeCallback;
			}

			state.ActionStateMachine.HandleChangeAction(currentQuestDetailsAction, new PropertyContainer("questid", questId));

			return questDetailsView;
		}

		/// <summary>
		/// Raised when closing the quest detail view.
		/// </summary>
		/// <param name="questId">Quest identifier.</param>
		/// <param name="completeClicked">If set to <c>true</c> the quest was scheduled to be turned in.</param>
		private void OnClosingQuestDetailsView(string questId, bool completeClicked)
		{
			if (currentQuestDetailsAction != null && currentQuestDetailsAction.QuestId == questId)
			{
				currentQuestDetailsAction = null;
			}

			subQuestChainsContainerView.DeselectSubQuest(questId);

			if (completeClicked)
			{
				// Turn off commands so they don't get run when updating the subquest views
				if (KittyQuestManager.IsQuestAbleToComplete(questId))
				{
					// Command chains stay off from here until the view update finishes. On failure
					// they are turned back on at once; on success, the coroutine callback turns
					// them on again.
					KittyQuestManager.RunCommandChains = false;
					if (!KittyQuestManager.TryMarkQuestAsComplete(questId))
					{
						KittyQuestManager.RunCommandChains = true;

						logger.Error("Could not complete quest with id '{0}'!", questId);
						return;
					}

					SubQuestDef subQuestDef = KittyQuestManager.GetQuestDef<SubQuestDef>(questId);
					// A reward whose item definition is missing is logged and skipped, and the
					// remaining rewards are still granted.
					for (int rewardIndex = 0; rewardIndex < subQuestDef.RewardDefList.Count; ++rewardIndex)
					{
						BaseQuestDef.RewardDef reward = subQuestDef.RewardDefList[rewardIndex];

						ItemDef rewardItemDef = ItemManager.GetItemDef(reward.Type);
						if (rewardItemDef == null)
						{
							logger.Error("Could not grant reward with id '{0}'!", reward.Id);
							continue;
						}
						IDeltaContext context = InventoryManager.AddQuestInventoryItem(rewardItemDef.Id, reward.Value, questId);

						Vector3 startPosition = Vector3.zero;
						// Rewards beyond the number of displayed reward items spawn their doober
						// at Vector3.zero.
						if (rewardIndex < questDetailsView.QuestRewardsView.QuestRewardItems.Count)
						{
							startPosition = questDetailsView.QuestRewardsView.QuestRewardItems[rewardIndex].DooberSpawnPosition;
						}

						LootManager.CreateTweeningLootDoober(context, rewardItemDef.Id, reward.Value, startPosition);
					}

					epicQuestView.UpdateView(activeEpicQuestModel.EpicQuestModel);
					StartCoroutine(UpdateSubQuestChainViews(() =>
					{
						KittyQuestManager.RunCommandChains = true;
					}));
				}
			}
		}

		/// <summary>
		/// Raises when deselecting any sub quests
		/// </summary>
		public void OnDeselectSubQuests()
		{
			if (currentQuestDetailsAction != null)
			{
				currentQuestDetailsAction.Complete();
			}
		}

		public QuestLogSubQuestView GetSubQuestView(string questId)
		{
			return subQuestChainsContainerView.FindSubQuestView(questId);
		}

		public IEnumerator SetNosePosition(Vector3 position)
		{
			yield return null;
			questDetailsView.SetNosePosition(position);
		}

		/// <summary>
		/// Called when the user's epic quests have been updated
		/// </summary>
		/// <param name="activeEpicQuestModel">Model.</param>
		public void OnModelUpdate(ActiveEpicQuestModel activeEpicQuestModel, ActiveEpicQuestModel.OnUpdateEventArgs e)
		{
			// When disabled, updates are dropped, not queued; TryShow catches up through
			// activeEpicQuestModel.Update. Updates that change the active epic quest are also
			// ignored here and picked up by TryShow's swap.
			if (disabled || e.ActiveEpicQuestChanged)
			{
				return;
			}

			if (activeEpicQuestModel.EpicQuestModel == null ||
				!activeEpicQuestModel.EpicQuestModel.Def.Visible)
			{
				// Hide the epic quest when it is removed
				Hide();
				return;
			}

			updateQuestChainViews = true;
		}

		/// <summary>
		/// Shows the new epic quest view (if there is one)
		/// </summary>
		private IEnumerator ShowNewEpicQuestView()
		{
			// Show all of the subquest chains
			foreach(var subQuestChainView in subQuestChainsContainerView.ActiveSubQuestChainViews)
			{
				// The chains are activated only so that RepositionLayout lays them all out. They
				// are then hidden again so that RevealNewSubQuestChains can animate them in.
				subQuestChainView.gameObject.SetActive(true);
			}

			// Reposition the layout
			subQuestChainsContainerView.RepositionLayout();

			// Hide all of the subquest chains - this assumes that all subquest chains will get shown or started
			foreach(var subQuestChainView in subQuestChainsContainerView.ActiveSubQuestChainViews)
			{
				subQuestChainView.gameObject.SetActive(false);
			}

			// Resize the background
			int questLogBackgroundHeight = subQuestChainsContainerView.ScrollContainerWidget.height + subQuestChainsContainerView.BackgroundResizePadding;
			yield return new ResizeQuestLogContainerBackground(subQuestChainsContainerView, questLogBackgroundHeight);

			yield return new RevealNewSubQuestChains(subQuestChainsContainerView.ActiveSubQuestChainViews);
		}

		/// <summary>
		/// Updates the activeEpicQuestViews by updating any active quests or removing any completed quests
		/// </summary>
		private IEnumerator UpdateSubQuestChainViews(System.Action completeCallback)
		{
			// Set before the first yield, so LateUpdate cannot start another update while this one
			// waits on animations.
			subQuestChainsUpdating = true;

			List<QuestLogSubQuestChainView> subQuestChainViewsToRemove = null;
			bool chainsRemoved = false;

			// For any other state, nothing is updated, but the callback still runs and the flags
			// are still cleared.
			if (activeEpicQuestModel.EpicQuestModel.State == DataEntityState.IN_PROGRESS ||
				activeEpicQuestModel.EpicQuestModel.State == DataEntityState.READY_TO_TURN_IN ||
				activeEpicQuestModel.EpicQuestModel.State == DataEntityState.COMPLETED)
			{
				// Go through each active quest and update them
				foreach(var subQuestChainView in subQuestChainsContainerView.ActiveSubQuestChainViews)
				{
					// Update each subquestview
					yield return new UpdateSubQuestChainView(subQuestChainView);

					// Check if completed and mark for removal if necessary
					if(subQuestChainView.IsComplete)
					{
						if(subQuestChainViewsToRemove == null)
						{
							subQuestChainViewsToRemove = new List<QuestLogSubQuestChainView>();
						}

						// Mark the subquestview for removal
						subQuestChainViewsToRemove.Add(subQuestChainView);

						// Deactivate subquestview
						subQuestChainView.gameObject.SetActive(false);
					}
				}

				subQuestChainsContainerView.TryEnableScrollView();

				if (subQuestChainViewsToRemove != null)
				{
					foreach (var subQuestChainView in subQuestChainViewsToRemove)
					{
						subQuestChainsContainerView.RemoveSubQuestChainView(subQuestChainView);
						chainsRemoved = true;
					}
				}

				// Play the complete animation and resize the background if necessary
				if (subQuestChainsContainerView.SubQuestChainViews.Count == 0)
				{
					epicQuestView.EnableButton(false);

					// Shrink the quest log back down
					yield return new ResizeQuestLogContainerBackground(subQuestChainsContainerView, 0);

					// Play the epic quest complete animation
					yield return new PlayEpicQuestCompleteAnimation(epicQuestView);
				}
				else if (chainsRemoved)
				{
					// A single remaining chain that is still inactive is revealed before the
					// layout is repositioned.
					if (subQuestChainsContainerView.SubQuestChainViews.Count == 1 &&
						!subQuestChainsContainerView.SubQuestChainViews[0].gameObject.activeSelf)
					{
						yield return new RevealNewSubQuestChains(subQuestChainsContainerView.SubQuestChainViews);
					}

					// Reposition the scroll view layout
					subQuestChainsContainerView.RepositionLayout();

					// Resize the background
					yield return new ResizeQuestLogContainerBackground(subQuestChainsContainerView,
						subQuestChainsContainerView.ScrollContainerWidget.height + subQuestChainsContainerView.BackgroundResizePadding);
				}
			}

			if (completeCallback != null)
			{
				completeCallback();
			}

			updateQuestChainViews = false;
			subQuestChainsUpdating = false;
			yield return null;
		}

		public void TryShow()
		{
			if (disabled || isActive)
			{
				return;
			}

			// Order matters: the model is refreshed, a new epic quest is swapped in and its views
			// built, and only then is the swap event dispatched.
			activeEpicQuestModel.Update(false);

			bool wasHidden = activeEpicQuestModel.HasNewEpicQuest;
			if (wasHidden)
			{
				activeEpicQuestModel.SwapActiveQuestModel();
				InitEpicQuest();
				activeEpicQuestModel.DispatchModelSwapEvent();
			}

			if (activeEpicQuestModel.EpicQuestModel == null ||
				!activeEpicQuestModel.EpicQuestModel.Def.Visible ||
				subQuestChainsContainerView.SubQuestChainViews.Count == 0)
			{
				return;
			}

			if (!isActive)
			{
				Show();
			}

			// A new or not-yet-started quest takes the reveal path. The flag is cleared first and
			// BeginEpicQuest sets it again only for an IN_PROGRESS quest.
			if (wasHidden || !currentActiveEpicQuestStarted)
			{
				currentActiveEpicQuestStarted = false;
				BeginEpicQuest(false);
			}
			else
			{
				updateQuestChainViews = true;
			}
		}

		private void Show(bool immediate = false)
		{
			if (isActive)
			{
				return;
			}

			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			epicQuestView.Show();

			// Colliders come back only when the fade-in finishes, so the log can't be tapped while
			// it is still fading.
			System.Action enableColliders = () =>
			{
				if (disabledColliders != null)
				{
					foreach (var collider in disabledColliders)
						collider.enabled = true;

					disabledColliders = null;
				}
			};

			if (immediate)
			{
				widget.alpha = 1.0f;
				enableColliders();
			}
			else
			{
				FadeTo(1.0f, enableColliders);
			}

			isActive = true;
		}

		private void FadeTo(float destinationAlpha, System.Action onComplete = null)
		{
			destinationAlpha = Mathf.Clamp01(destinationAlpha);
			// Cancels a running fade, so a Show and a Hide fade never fight over the alpha. A
			// cancelled Show fade does not run its onComplete, which is why Hide keeps the earlier
			// list.
			LeanTween.cancel(gameObject);
			LeanTween.value(gameObject, widget.alpha, destinationAlpha, tweenInOutTime)
				.setOnUpdate((float alpha) =>
				{
					widget.alpha = alpha;
				})
				.setOnComplete(onComplete);
		}

		public void Hide(bool immediate = false)
		{
			if (!isActive)
			{
				return;
			}

			Collider[] colliders = GetComponentsInChildren<Collider>();
			// Appends to any earlier list instead of replacing it. If a Show fade was cancelled
			// before its enable callback ran, those colliders stay listed and are re-enabled by
			// the next Show. Only enabled colliders are added, so ones already off are neither
			// listed twice nor switched on later.
			disabledColliders = (disabledColliders ?? Enumerable.Empty<Collider>()).Concat(colliders.Where(c => c.enabled)).ToArray();
			foreach (var collider in disabledColliders)
				collider.enabled = false;

			if (immediate)
			{
				widget.alpha = 0.0f;
			}
			else
			{
				FadeTo(0.0f);
			}

			foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
				particleSystem.Stop();

			UpdateEntryClipping();

			if (questDetailsView != null)
			{
				questDetailsView.Hide(true);
			}

			isActive = false;
		}

		/// <summary>
		/// Show the view if appropriate.
		/// </summary>
		/// <param name="show"><c>True</c> will attempt to show the self, <c>False will not.</c></param>
		public void Reenable(bool show)
		{
			disabled = false;
			if (show)
			{
				TryShow();
			}
		}

		/// <summary>
		/// Hide the view.
		/// </summary>
		/// <param name="hide">If <c>True</c> then the view will be hidden.</param>
		public void Disable(bool hide = true)
		{
			disabled = true;
			if (hide)
			{
				Hide();
			}
		}

		/// <summary>
		/// Disable the view and try to activate the quest at the same time.
		/// </summary>
		/// <param name="questId">Quest identifier.</param>
		public void StartEpicQuest(string questId)
		{
			// Disabled before activating, so any model update raised meanwhile is ignored by
			// OnModelUpdate.
			Disable();
			KittyQuestManager.TryActivateQuest(questId);
		}

		/// <summary>
		/// Clips content to match visibility of background.
		/// </summary>
		private void UpdateEntryClipping()
		{
		}

		public void WhitelistEntry(string questId)
		{
			if (activeEpicQuestModel != null &&
				activeEpicQuestModel.EpicQuestDef != null &&
				activeEpicQuestModel.EpicQuestDef.Id == questId)
			{
				epicQuestView.GetComponentInChildren<Collider>().enabled = true;
			}
			else
			{
				subQuestChainsContainerView.WhitelistEntry(questId);
			}
		}

		/// <summary>
		/// Fetches the Transform of an entry.
		/// </summary>
		/// <returns>Transofrm of entry, null if not found.</returns>
		/// <param name="questId">The identifier of the quest to find from 'quest.xml'.</param>
		public Transform UpdateEntry(string questId)
		{
			// Asking for an entry first tries to show the log; the log can still stay hidden if
			// TryShow returns early.
			if (!isActive)
			{
				TryShow();
			}

			if (activeEpicQuestModel != null &&
				activeEpicQuestModel.EpicQuestDef != null &&
				activeEpicQuestModel.EpicQuestDef.Id == questId)
			{
				return epicQuestView.Button.transform;
			}
			else
			{
				return subQuestChainsContainerView.GetEntry(questId);
			}
		}

		/// <summary>
		/// Disables the colliders.
		/// </summary>
		public void DisableColliders()
		{
			// Restoring first empties changedColliders, so the Add below never meets a collider
			// that is already a key and cannot throw. Only enabled colliders are recorded, so
			// every stored value is true.
			ReturnCollidersToPreviousState();

			//we have to find, store and disable colliders(BoxCollider) that are active since they will override
			//our target colliders(PolygonCollider) that control clicking
			foreach (var collider in gameObject.GetComponentsInChildren<Collider>())
			{
				if (collider.enabled)
				{
					changedColliders.Add(collider, collider.enabled);
					collider.enabled = false;
				}
			}
		}

		/// <summary>
		/// Return colliders that we disabled on previous update to prior state
		/// </summary>
		public void ReturnCollidersToPreviousState()
		{
			foreach (var collider in changedColliders.Keys)
			{
				// Colliders destroyed since they were recorded are skipped.
				if (collider != null)
				{
					collider.enabled = changedColliders[collider];
				}
			}
			changedColliders.Clear();
		}

		#region Helper Enumerators

		/// <summary>
		/// Unity polls keepWaiting each frame. Each subclass starts its work in its constructor,
		/// before the yield, and clears the flag from a callback.
		/// </summary>
		private class BaseCustomYieldInstruction : CustomYieldInstruction
		{
			protected bool shouldKeepWaiting = true;

			public override bool keepWaiting
			{
				get
				{
					return shouldKeepWaiting;
				}
			}
		}

		private class PlayEpicQuestCompleteAnimation : BaseCustomYieldInstruction
		{
			public PlayEpicQuestCompleteAnimation(QuestLogEpicQuestView epicQuestView)
			{
				epicQuestView.ShowCompleteFlow(OnComplete);
			}

			private void OnComplete()
			{
				shouldKeepWaiting = false;
			}
		}

		private class ResizeQuestLogContainerBackground : BaseCustomYieldInstruction
		{
			public ResizeQuestLogContainerBackground(QuestLogSubQuestChainContainerView containerView, int height)
			{
				containerView.ResizeBackground(height, true, OnBackgroundResized);
			}

			private void OnBackgroundResized()
			{
				shouldKeepWaiting = false;
			}
		}

		private class RevealNewSubQuestChains : BaseCustomYieldInstruction
		{
			private const float REVEAL_DELAY = 0.2f;

			private int numRevealAnimationsComplete = 0;
			private float delayBetweenReveals = 0;
			private int currentSubQuestChainReveal = 0;

			private List<QuestLogSubQuestChainView> subQuestChainViews;

			public RevealNewSubQuestChains(List<QuestLogSubQuestChainView> subQuestChainViews)
			{
				this.subQuestChainViews = subQuestChainViews;

				// Setup the reveal of subquestchains
				for (int i = 0; i < subQuestChainViews.Count; ++i)
				{
					// One call is scheduled per view, REVEAL_DELAY apart. Three views reveal at 0,
					// 0.2 and 0.4 seconds.
					DelayedCallController.DelayCall(delayBetweenReveals, OnRevealSubQuestChainView);
					delayBetweenReveals += REVEAL_DELAY;
				}
			}

			private void OnRevealSubQuestChainView()
			{
				if (currentSubQuestChainReveal < subQuestChainViews.Count)
				{
					// Set up an animation event to play the sound effect
					subQuestChainViews[currentSubQuestChainReveal].RevealAnimationCompleteEvent += OnRevealAnimationComplete;

					// Activate the sub quest chain and play the animation
					subQuestChainViews[currentSubQuestChainReveal].PlayAnimation("UI_Animation_HUDQuestLog_SpawnNewStack");
				}
				else
				{
					shouldKeepWaiting = false;
				}

				currentSubQuestChainReveal++;
			}

			private void OnRevealAnimationComplete(QuestLogSubQuestChainView subQuestChainView)
			{
				// Remove the event
				subQuestChainView.RevealAnimationCompleteEvent -= OnRevealAnimationComplete;

				// Increment the number of animations that have completed
				if (++numRevealAnimationsComplete >= subQuestChainViews.Count)
				{
					shouldKeepWaiting = false;
				}
			}
		}

		private class UpdateSubQuestChainView : BaseCustomYieldInstruction
		{
			private QuestLogSubQuestChainView subQuestChainView;

			public UpdateSubQuestChainView(QuestLogSubQuestChainView subQuestChainView)
			{
				this.subQuestChainView = subQuestChainView;

				subQuestChainView.SubQuestChainState.Update();
				// Only the first sub quest view's model decides the chain's state.
				SubQuestModel subQuestModel = subQuestChainView.SubQuestViews[0].Model;
				if (subQuestModel == null)
				{
					// NOTE: Model being null implies that the view is a dummy view - all other views that have no state have
					// a model created for them (CompleteQuest ref: AbstractEpicQuestController.AddSubQuestToEpicQuest)
					// Quests with empty def lists should actually be safe to remove in
					// QuestLogView.UpdateSubQuestChainView instead of having this breakout.
					OnComplete();
					return;
				}
				int state = subQuestModel.CurrentState;

				// Update the quest progress bar
				subQuestChainView.SubQuestViews[0].UpdateProgressBar(false);

				// Completed quests hold the wait until their animate-out event fires; every other
				// state finishes at once.
				if (state >= DataEntityState.COMPLETED)
				{
					// Hook into the complete of event of the subquest and then remove it
					subQuestChainView.CompletedQuestAnimatedOutEvent += OnComplete;
					subQuestChainView.HandleQuestComplete();
				}
				else if (state == DataEntityState.READY_TO_TURN_IN)
				{
					// Play the quest ready to turn in animation
					subQuestChainView.HandleQuestAbleToComplete();
					OnComplete();
				}
				else if (state == DataEntityState.IN_PROGRESS)
				{
					// Play the animation that the quest has just started
					subQuestChainView.HandleQuestInProgress();
					OnComplete();
				}
				else if (state == DataEntityState.AVAILABLE)
				{
					// Play the quest available animation
					subQuestChainView.HandleQuestAvailable();
					OnComplete();
				}
				else
				{
					OnComplete();
				}
			}

			private void OnComplete()
			{
				// The chain state is reset after every update, whether or not an animation was
				// played.
				subQuestChainView.SubQuestChainState.Reset();

				shouldKeepWaiting = false;
			}
		}

		#endregion
	}
}
