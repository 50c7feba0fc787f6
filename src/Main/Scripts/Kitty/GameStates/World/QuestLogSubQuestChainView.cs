using System;
using System.Collections.Generic;
using System.Linq;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI.State;
using Core;
using Core.Pool;
using Kitty.Utils;
using UnityEngine;
using Animation = UnityEngine.Animation;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Shows a chain's unfinished, visible sub-quests as a stack; element 0 of subQuestViews is the
	/// front quest. Every Handle*, PlaySelected and PlayDeselected call indexes [0], so they need
	/// at least one view.
	/// </summary>
	public class QuestLogSubQuestChainView : MonoBehaviour, IPoolable, IDisposable
	{
		// ACTIONS
		public System.Action<QuestLogSubQuestChainView> RevealAnimationCompleteEvent;
		public System.Action CompletedQuestAnimatedOutEvent;
		public System.Action<string> SubQuestSelectedEvent;
		public System.Action SubQuestDeselectedEvent;
		
		// CONSTANTS

		// Animation IDs
		public const string ANIM_REVEAL = "UI_Animation_HUDQuestLog_SpawnNewStack";
		public const string ANIM_NEW = "UI_Animation_HUDQuestLog_ShowNewToaster";
		public const string ANIM_PROGRESS = "UI_Animation_HUDQuestLog_QuestProgress";
		public const string ANIM_ABLE_TO_COMPLETE = "UI_Animation_HUDQuestLog_QuestProgressToComplete";
		public const string ANIM_SELECTED = "UI_Animation_HUDQuestLog_ToSelected";
		public const string ANIM_DESELECTED = "UI_Animation_HUDQuestLog_ToUnselected";
		
		// Toaster UI state names
		public const string TOASTER_UI_STATE_NONE = "NoToaster";
		public const string TOASTER_UI_STATE_NEW = "ShowNew";
		public const string TOASTER_UI_STATE_COMPLETE = "ShowComplete";
		
		// How frequently progress bar changes are shown (current progress vs previous progress)
		public const float SECONDS_BETWEEN_PROGRESS_UPDATE = 1f;

		// COMPONENTS

		[SerializeField] private Transform subQuestViewsContainer;
		[SerializeField] private Animation animationController;
		[SerializeField] private UIStateController toasterUIStateController;
		[SerializeField] private AnimatorProxy animatorProxy;

		// MEMBERS

		// Quickly caching transform
		private Transform cachedTransform;

		// Quest models
		private SubQuestChainModel subQuestChainModel;

		// Quest view pool
		private GameObjectPool<QuestLogSubQuestView> subQuestEntryPool;

		// Contains spawned quest views
		private List<QuestLogSubQuestView> subQuestViews = new List<QuestLogSubQuestView>();
		
		// Contains the current progress and state so we can show the right animations
		private SubQuestChainStateData subQuestChainStateData;
		
		// Currently playing animation id
		private string currentAnimation;
		
		// PUBLIC INTERFACE

		public bool IsComplete
		{
			// Views leave the list only once their complete animation has finished, so a chain is
			// not complete while its last quest is still animating out.
			get { return subQuestViews.Count == 0; }
		}

		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null)
				{
					cachedTransform = transform;
				}

				return cachedTransform;
			}
		}

		public UIStateController ToasterUIStateController
		{
			get { return toasterUIStateController; }
		}

		public SubQuestChainStateData SubQuestChainState
		{
			get { return subQuestChainStateData; }
		}

		public List<QuestLogSubQuestView> SubQuestViews
		{
			get { return subQuestViews; }
		}

		public SubQuestChainModel SubQuestChainModel
		{
			get { return subQuestChainModel; }
		}

		public void Init(SubQuestChainModel subQuestChainModel, GameObjectPool<QuestLogSubQuestView> subQuestEntryPool, int subQuestViewDepth)
		{
			// Keep a copy of the reference so that we can create / destroy our quest views from the pool later
			this.subQuestChainModel = subQuestChainModel;
			this.subQuestEntryPool = subQuestEntryPool;
			
			// Built before any view is added. With subQuestViews still empty, the constructor's
			// Reset returns early and leaves every field at zero until a later Reset or Update.
			subQuestChainStateData = new SubQuestChainStateData(this);
			
			bool needFocus = false;
			
			// Walks the linked chain from Root through Next. Each created view gets one less depth
			// than the one before; a start depth of 10 gives 10, 9, 8.
			for (SubQuestModel subQuestModel = subQuestChainModel.Root; subQuestModel != null; subQuestModel = subQuestModel.Next)
			{
				// If subquest is not complete and visible, create a view for it
				if (KittyQuestManager.IsQuestCompleted(subQuestModel.Def.Id) == false
				    && subQuestModel.Def.Visible)
				{
					// Crate panel in pool
					QuestLogSubQuestView subQuestView = subQuestEntryPool.Get();
					// Pooled views can come back inactive.
					subQuestView.gameObject.SetActive(true);

					// Attach to container and give it the data it needs
					subQuestView.transform.SetParent(subQuestViewsContainer, false);
					subQuestView.Init(this, subQuestModel, subQuestViewDepth, needFocus);
					subQuestView.OnSelected = OnSubQuestSelected;
					subQuestView.OnDeselected = OnSubQuestDeselected;

					// Keep a reference for management purposes
					subQuestViews.Add(subQuestView);

					// Only the first created view is initialised with needFocus false; every later
					// one gets true.
					if (needFocus == false)
					{
						needFocus = true;
					}

					// Decrement depth counter so that our next quest view can be spawned behind the current one
					subQuestViewDepth--;
				}
			}
		}

		/// <summary>
		/// Only the selected and deselected listeners are cleared; RevealAnimationCompleteEvent and
		/// CompletedQuestAnimatedOutEvent keep theirs.
		/// </summary>
		public void Dispose()
		{
			SubQuestSelectedEvent = null;
			SubQuestDeselectedEvent = null;
			
			foreach (QuestLogSubQuestView subQuestView in subQuestViews)
			{
				subQuestView.Dispose();
			}
			
			subQuestViews.Clear();
		}

		private bool IsQuestProgressLost()
		{
			return subQuestChainStateData.ActiveQuestCurrentProgress < subQuestChainStateData.ActiveQuestPreviousProgress;
		}

		private bool IsQuestProgressGained()
		{
			return subQuestChainStateData.ActiveQuestCurrentProgress > subQuestChainStateData.ActiveQuestPreviousProgress;
		}

		// Handles CurrentState == QuestDefState.Available
		public void HandleQuestAvailable()
		{
			toasterUIStateController.ChangeState(TOASTER_UI_STATE_NEW);
		}

		// Handles CurrentState == QuestDefState.InProgress
		public void HandleQuestInProgress()
		{
			long now = ServerTimestampManager.NowTimestamp;
			// A drop in progress is shown at once. A gain is shown only when more than
			// SECONDS_BETWEEN_PROGRESS_UPDATE has passed since the last shown timestamp: with last
			// shown 100, now 101 is skipped and 102 is shown. Equal progress shows nothing.
			if (IsQuestProgressLost()
			    || (IsQuestProgressGained() && now - subQuestChainStateData.ActiveQuestLastProgressShownTimestamp > SECONDS_BETWEEN_PROGRESS_UPDATE))
			{
				subQuestViews[0].UpdateReadyBadge();
				toasterUIStateController.ChangeState(TOASTER_UI_STATE_NONE);

				// Quest progress iterated, play animations
				if (IsQuestProgressGained())
				{
					subQuestViews[0].PlayAnimation("UI_Animation_HUDQuestLog_QuestProgressChipVer");
					
					PlayAnimation(ANIM_PROGRESS);

					// Update quest progress bar
					subQuestViews[0].UpdateProgressBar(false);
				}
				// ProgressLost
				else
				{
					subQuestViews[0].UpdateProgressBar(true);

					subQuestViews[0].PlayAnimation("UI_Animation_HUDQuestLog_QuestCompleteToProgressChipVer");
				}
			}
		}

		// Handles CurrentState == QuestDefState.AbleToComplete
		public void HandleQuestAbleToComplete()
		{
			// Transitioning to a new state, play animation
			if (subQuestChainStateData.ActiveQuestCurrentState != subQuestChainStateData.ActiveQuestPreviousState)
			{
				toasterUIStateController.ChangeState(TOASTER_UI_STATE_NONE);
				
				PlayAnimation(ANIM_ABLE_TO_COMPLETE);
				subQuestViews[0].PlayAnimation("UI_Animation_HUDQuestLog_QuestProgressToCompleteChipVer");
			}
			else
			{
				// No more changes so just show complete artwork
				OnAbleToCompleteAnimationComplete();
			}
			
			subQuestViews[0].UpdateReadyBadge();
		}
		
		private void OnAbleToCompleteAnimationComplete()
		{
			toasterUIStateController.ChangeState(TOASTER_UI_STATE_COMPLETE);
		}

		// Handles CurrentState == QuestDefState.Completed
		public void HandleQuestComplete()
		{
			// Stops clicks on the quest while it animates out.
			subQuestViews[0].ButtonCollider.enabled = false;
			toasterUIStateController.ChangeState(TOASTER_UI_STATE_NONE);

			// A selected quest is deselected first, and the complete animation waits for the
			// animator proxy's next AnimationComplete. An unselected quest starts it at once.
			if (subQuestViews[0].Selected)
			{
				animatorProxy.AnimationComplete += OnReadyToPlayQuestComplete;
				
				// Deselect
				PlayDeselected();
			}
			else
			{
				OnReadyToPlayQuestComplete(null);
			}
		}

		private void OnReadyToPlayQuestComplete(string animationId)
		{
			// Unsubscribing first makes this one-shot. It is harmless when the method was called
			// directly with null.
			animatorProxy.AnimationComplete -= OnReadyToPlayQuestComplete;
			// Complete quest
			subQuestViews[0].CompletedAnimatedOutEvent += OnCompletedSubQuestAnimatedOut;
			subQuestViews[0].PlayAnimation("UI_Animation_HUDQuestLog_CompleteAChip");

			// Focus on next quest
			if (subQuestViews.Count > 1)
			{
				// Play animation once animator is loaded
				// In case we become complete before our child quest views have animated into stacked position, don't show the background ui
				subQuestViews[1].ShouldStack = false;
				subQuestViews[1].AnimatedInFromBackgroundEvent += OnBackgroundSubQuestAnimatedIn;
				subQuestViews[1].PlayAnimation("UI_Animation_HUDQuestLog_MoveSecondChipToFront");
			}
		}

		private void OnCompletedSubQuestAnimatedOut(QuestLogSubQuestView subQuestView)
		{
			// Ignores a view that has already been removed, such as a duplicate event or one after
			// Dispose.
			if(subQuestViews.Contains(subQuestView) == false)
				return;

			// Free quest view
			subQuestViews.Remove(subQuestView);
			subQuestView.Dispose();
			subQuestEntryPool.Free(subQuestView);
			
			// Notify listeners of event
			if (CompletedQuestAnimatedOutEvent != null)
			{
				CompletedQuestAnimatedOutEvent();
			}
		}

		private void OnBackgroundSubQuestAnimatedIn(QuestLogSubQuestView subQuestView)
		{
			// One-shot: each move-to-front handles its own arrival once.
			subQuestView.AnimatedInFromBackgroundEvent -= OnBackgroundSubQuestAnimatedIn;

			// Check state to play correct animation
			if (subQuestView.Model.CurrentState == 1)
			{
				PlayAnimation(ANIM_NEW);
			}
			else
			{
				// Not in progress, check if it needs to play able to complete animation
				if (subQuestView.Model.CurrentState == 3)
				{
					ToasterUIStateController.ChangeState(TOASTER_UI_STATE_COMPLETE);
					subQuestView.PlayAnimation("UI_Animation_HUDQuestLog_QuestProgressToCompleteChipVer");
				}

				subQuestView.UpdateReadyBadge();
				subQuestView.UpdateProgressBar(true);
			}
		}

		// Sets the animation state for the root view. Also resets the focus on the quest view selected bar.
		public void PlayAnimation(string animationName)
		{
			// Ensure object is active first
			if (gameObject.activeInHierarchy == false)
			{
				gameObject.SetActive(true);
			}

			currentAnimation = animationName;
			animationController.Play(animationName);
		}

		// Play selected animations
		public void PlaySelected()
		{
			PlayAnimation(ANIM_SELECTED);
			subQuestViews[0].PlayAnimation("UI_Animation_HUDQuestLog_ToSelectedChipVer");
		}

		// Play deselected animations
		public void PlayDeselected()
		{
			// Can only do this if we are currently in a selected state, otherwise we may play the state in the wrong order
			// i.e. We were in the selected animation, but we request the deselected animation. The root container hasn't played
			// the selected animation but shows the animation starting from deselected state
			if (currentAnimation == ANIM_SELECTED)
			{
				PlayAnimation(ANIM_DESELECTED);
				subQuestViews[0].PlayAnimation("UI_Animation_HUDQuestLog_ToUnselectedChipVer");
			}
		}

		public void OnSubQuestSelected(string questId)
		{
			// Selecting clears only the "new" toaster; a complete toaster stays.
			if (toasterUIStateController.CurrentStateName == TOASTER_UI_STATE_NEW)
			{
				toasterUIStateController.ChangeState(TOASTER_UI_STATE_NONE);
			}
			
			if (SubQuestSelectedEvent != null)
			{
				SubQuestSelectedEvent(questId);
			}
		}

		public void OnSubQuestDeselected(string questId)
		{
			// The quest id is not forwarded to SubQuestDeselectedEvent listeners.
			if (SubQuestDeselectedEvent != null)
			{
				SubQuestDeselectedEvent();
			}
		}

		/// <summary>
		/// No per-pool work; setup happens in Init and teardown in Dispose.
		/// </summary>
		public void OnGet()
		{
			
		}

		public void OnFree()
		{
			
		}

		public void OnRevealAnimationComplete()
		{
			if (RevealAnimationCompleteEvent != null)
			{
				RevealAnimationCompleteEvent(this);
			}
		}
		
		/// <summary>
		/// Keeps previous and current state and progress of the front view so the handlers can tell
		/// transitions apart. After Update, progress 0.4 then a read of 0.6 gives previous 0.4 and
		/// current 0.6, which counts as gained.
		/// </summary>
		public class SubQuestChainStateData
		{
			private QuestLogSubQuestChainView subQuestChainView;

			// State
			private int activeQuestPreviousState;
			private int activeQuestCurrentState;

			// Progress
			private float activeQuestPreviousProgress;
			private float activeQuestCurrentProgress;
			
			// When did we last shown a quest progress update on progress bar?
			private long activeQuestLastProgressShownTimestamp;
			
			public SubQuestChainStateData(QuestLogSubQuestChainView subQuestChainView)
			{
				this.subQuestChainView = subQuestChainView;
				
				// Setup initial values
				Reset();
			}

			public void Update()
			{
				// Get current quest model to check progress
				SubQuestModel subQuestModel = GetCurrentSubQuestModel();
				// With no views, the last values stay as they were.
				if (subQuestModel == null)
				{
					return;
				}

				activeQuestPreviousState = activeQuestCurrentState;
				activeQuestPreviousProgress = activeQuestCurrentProgress;

				activeQuestCurrentState = subQuestModel.CurrentState;
				activeQuestCurrentProgress = KittyQuestManager.GetQuestCompletionPercentage(subQuestModel.Def.Id);
			}

			public void Reset()
			{
				// Get current quest model to check progress
				SubQuestModel subQuestModel = GetCurrentSubQuestModel();
				if (subQuestModel == null)
				{
					return;
				}

				activeQuestCurrentState = subQuestModel.CurrentState;
				activeQuestCurrentProgress = KittyQuestManager.GetQuestCompletionPercentage(subQuestModel.Def.Id);

				// Previous is set equal to current so the next check sees no change.
				activeQuestPreviousState = activeQuestCurrentState;
				activeQuestPreviousProgress = activeQuestCurrentProgress;

				// Resets the throttle so a gain right after Reset waits one interval before it is
				// shown.
				activeQuestLastProgressShownTimestamp = ServerTimestampManager.NowTimestamp;
			}

			private SubQuestModel GetCurrentSubQuestModel()
			{
				if (subQuestChainView.SubQuestViews.Any() == false)
				{
					return null;
				}

				return subQuestChainView.SubQuestViews[0].Model;
			}
			
			public int ActiveQuestPreviousState
			{
				get { return activeQuestPreviousState; }
			}

			public int ActiveQuestCurrentState
			{
				get { return activeQuestCurrentState; }
			}

			public float ActiveQuestPreviousProgress
			{
				get { return activeQuestPreviousProgress; }
			}

			public float ActiveQuestCurrentProgress
			{
				get { return activeQuestCurrentProgress; }
			}

			public long ActiveQuestLastProgressShownTimestamp
			{
				get { return activeQuestLastProgressShownTimestamp; }
				set { activeQuestLastProgressShownTimestamp = value; }
			}
		}

	}
}
