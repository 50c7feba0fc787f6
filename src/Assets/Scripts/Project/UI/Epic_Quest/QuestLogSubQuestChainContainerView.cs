/*
 * Builds and manages the list of sub-quest chain views for the active epic quest inside a
 * scrollable panel. Init captures the background's authored height as its maximum, hides the two
 * templates and creates pools from them; it must run before any other call. Dispose releases the
 * pools and the drag handler. CreateSubquestChainViews rebuilds one pooled chain view per
 * unfinished chain and wires each chain's select and deselect events to the parent QuestLogView.
 * The background is sized to the layout's height plus padding, clamped to that maximum, and
 * scrolling is only enabled once more than three chains count as active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Pool;
using gs.log;
using Kitty.DataModel;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class QuestLogSubQuestChainContainerView : MonoBehaviour
    {
        /// <summary>
        /// Scrolling switches on only above this many active chains. ResizeBackground also
        /// repositions the scroll view at exactly this count.
        /// </summary>
        private const int POOL_INITIAL_COUNT = 3;
        private const int MAX_CHAINS_BEFORE_SCROLL = 3;

        /// <summary>
        /// Extra height added to the layout's height when sizing the background.
        /// </summary>
        [SerializeField]
        private int backgroundResizePadding = 50;

        [SerializeField]
        private QuestLogSubQuestChainView subQuestChainViewTemplate = null;

        [SerializeField]
        private QuestLogSubQuestView subQuestViewTemplate = null;

        [SerializeField]
        private UIWidget scrollContainerWidget = null;

        [SerializeField]
        private UILayout scrollContainerLayout = null;

        [SerializeField]
        private UIScrollView scrollView = null;

        [SerializeField]
        private UIWidget backgroundWidget = null;

        private string epicQuestId = null;
        private GameObjectPool<QuestLogSubQuestChainView> subQuestChainViewEntryPool;
        private GameObjectPool<QuestLogSubQuestView> subQuestEntryPool;
        private QuestLogView parentView = null;

        /// <summary>
        /// Background height read in Init; ResizeBackground never goes above it.
        /// </summary>
        private int backgroundWidgetMaxHeight = 0;

        private List<QuestLogSubQuestChainView> subQuestChainViews = new List<QuestLogSubQuestChainView>();
        private ActiveEpicQuestModel activeEpicQuestModel = null;

        /// <summary>
        /// Panel depth of the sub-quest template, handed to each chain view's Init.
        /// </summary>
        private int startingSubquestEntryDepth = 0;

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<QuestLogSubQuestChainContainerView>();

        public string EpicQuestId { get { return epicQuestId; } }
        public QuestLogView ParentView { get { return parentView; } }
        public UIWidget ScrollContainerWidget { get { return scrollContainerWidget; } }
        public List<QuestLogSubQuestChainView> SubQuestChainViews { get { return subQuestChainViews; } }
        /// <summary>
        /// Builds a new filtered list on every read.
        /// </summary>
        public List<QuestLogSubQuestChainView> ActiveSubQuestChainViews
        {
            get
            {
                return subQuestChainViews.Where(IsQuestChainActive).ToList();
            }
        }
        public int BackgroundResizePadding { get { return backgroundResizePadding; } }
        public UIWidget BackgroundWidget { get { return backgroundWidget; } }

        /// <summary>
        /// Order matters here. The templates are reparented and deactivated before the pools are
        /// built from them, and the depth is read from the template's panel. The parent's deselect
        /// handler is subscribed to scroll drags, so parentView must be non-null here and in
        /// Dispose.
        /// </summary>
        public void Init(ActiveEpicQuestModel activeEpicQuestModel, QuestLogView parentView)
        {
            this.activeEpicQuestModel = activeEpicQuestModel;
            this.parentView = parentView;

            backgroundWidgetMaxHeight = backgroundWidget.height;

            subQuestChainViewTemplate.transform.SetParent(this.transform, false);
            subQuestChainViewTemplate.gameObject.SetActive(false);

            subQuestViewTemplate.transform.SetParent(this.transform, false);
            subQuestViewTemplate.gameObject.SetActive(false);

            startingSubquestEntryDepth = subQuestViewTemplate.UiPanel.depth;

            subQuestChainViewEntryPool = new GameObjectPool<QuestLogSubQuestChainView>(subQuestChainViewTemplate, POOL_INITIAL_COUNT);
            subQuestEntryPool = new GameObjectPool<QuestLogSubQuestView>(subQuestViewTemplate, POOL_INITIAL_COUNT);
            scrollView.onDragStarted += parentView.OnDeselectSubQuests;
        }

        public void Dispose()
        {
            epicQuestId = null;

            if (subQuestChainViewEntryPool != null)
            {
                subQuestChainViewEntryPool.Dispose();
                subQuestChainViewEntryPool = null;
            }

            if (subQuestEntryPool != null)
            {
                subQuestEntryPool.Dispose();
                subQuestEntryPool = null;
            }

            scrollView.onDragStarted -= parentView.OnDeselectSubQuests;
        }

        /// <summary>
        /// Empty chains never count. A chain whose first sub-quest is not the final chain quest
        /// always counts; one that starts with it counts only when it is the only chain. Example:
        /// three chains, one starting with the final quest, gives two active.
        /// </summary>
        private bool IsQuestChainActive(QuestLogSubQuestChainView subQuestChainView)
        {
            if (subQuestChainView.SubQuestViews.Count == 0)
            {
                return false;
            }

            return !subQuestChainView.SubQuestViews[0].Model.Def.FinalQuestChainQuest ||
                subQuestChainView.SubQuestViews[0].Model.Def.FinalQuestChainQuest && subQuestChainViews.Count == 1;
        }

        /// <summary>
        /// Takes a view from the pool, parents it under the layout and wires its events to the
        /// parent. It is shown only when showImmediately is set and the chain model has an Active
        /// entry. Hidden views are still tracked in the list.
        /// </summary>
        public void AddSubQuestChainView(SubQuestChainModel subQuestChainModel, bool showImmediately)
        {
            QuestLogSubQuestChainView newSubQuestChainView = subQuestChainViewEntryPool.Get();
            newSubQuestChainView.transform.SetParent(scrollContainerLayout.transform, false);
            newSubQuestChainView.Init(subQuestChainModel, subQuestEntryPool, startingSubquestEntryDepth);

            newSubQuestChainView.SubQuestSelectedEvent += parentView.OnShowQuestDetails;
            newSubQuestChainView.SubQuestDeselectedEvent += parentView.OnDeselectSubQuests;
            
            newSubQuestChainView.gameObject.SetActive(showImmediately && subQuestChainModel.Active != null);

            subQuestChainViews.Add(newSubQuestChainView);

            scrollContainerLayout.Reposition();
        }

        public void RemoveSubQuestChainView(QuestLogSubQuestChainView subQuestChainView)
        {
            if (subQuestChainView == null)
            {
                return;
            }

            // Removed from the list before being freed, so the list no longer refers to it once it
            // goes back to the pool.
            subQuestChainViews.Remove(subQuestChainView);
            FreeSubQuestChainView(subQuestChainView);
        }

        /// <summary>
        /// Unsubscribes the parent's handlers before the view returns to the pool, so a reused
        /// instance does not keep its old registration.
        /// </summary>
        private void FreeSubQuestChainView(QuestLogSubQuestChainView subQuestChainView)
        {
            subQuestChainView.SubQuestSelectedEvent -= parentView.OnShowQuestDetails;
            subQuestChainView.SubQuestDeselectedEvent -= parentView.OnDeselectSubQuests;

            subQuestChainView.Dispose();
            subQuestChainViewEntryPool.Free(subQuestChainView);
        }

        /// <summary>
        /// Clears existing views first so repeated calls don't duplicate them, and skips completed
        /// chains. When shown, the background takes the layout's height plus padding; otherwise it
        /// collapses to 0, which also hides it.
        /// </summary>
        public void CreateSubquestChainViews(bool show)
        {
            ClearSubquestChainViews();

            foreach (SubQuestChainModel subQuestChainModel in activeEpicQuestModel.EpicQuestModel.SubQuestChains)
            {
                if (subQuestChainModel.IsCompleted)
                {
                    continue;
                }

                AddSubQuestChainView(subQuestChainModel, show);
            }

            if (show)
            {
                ResizeBackground(ScrollContainerWidget.height + BackgroundResizePadding, false);
            }
            else
            {
                ResizeBackground(0, false);
            }
        }

        public void ClearSubquestChainViews()
        {
            // Frees every view and clears the list only after the loop, since removing items
            // inside the foreach would break the enumeration.
            foreach (QuestLogSubQuestChainView subQuestChainView in subQuestChainViews)
            {
                FreeSubQuestChainView(subQuestChainView);
            }

            subQuestChainViews.Clear();
        }

        public void SizeBackgroundToUILayoutHeight(bool animate = false, Action completeCallback = null)
        {
            ResizeBackground(scrollContainerWidget.height + backgroundResizePadding, animate, completeCallback);
        }

        /// <summary>
        /// Clamps the height to the range from 0 to the height captured in Init: with a max of 400,
        /// 520 becomes 400 and -10 becomes 0. Animated resizes tween over 0.5 seconds with ease-out
        /// and call completeCallback at the end. Otherwise the height is set at once and the
        /// callback runs before returning.
        /// </summary>
        public void ResizeBackground(int newHeight, bool animate = false, Action completeCallback = null)
        {
            newHeight = Math.Max(Math.Min(newHeight, backgroundWidgetMaxHeight), 0);

            if (animate)
            {
                LeanTween.value(gameObject, backgroundWidget.height, newHeight, 0.5f)
                .setEase(LeanTweenType.easeOutQuad)
                .setOnUpdate(OnResizeBackgroundUpdate)
                .setOnComplete(completeCallback);
            }
            else
            {
                backgroundWidget.height = newHeight;
                UpdateBackgroundVisibility(newHeight);

                if (completeCallback != null)
                {
                    completeCallback();
                }
            }

            // Runs right away, even while an animated resize is still running.
            if (ActiveSubQuestChainViews.Count == MAX_CHAINS_BEFORE_SCROLL)
            {
                RepositionScrollView();
            }
        }

        private void OnResizeBackgroundUpdate(float value)
        {
            // Widget height is an int, so the tweened float is truncated.
            backgroundWidget.height = (int) value;
            UpdateBackgroundVisibility(value);
        }

        /// <summary>
        /// Alpha goes to 0 at a height of 0 or less and back to 1 above 0, and is only written when
        /// it is not already on the matching side.
        /// </summary>
        private void UpdateBackgroundVisibility(float height)
        {
            if (backgroundWidget.alpha > 0 && height <= 0)
            {
                backgroundWidget.alpha = 0;
            }
            else if (backgroundWidget.alpha < 1 && height > 0)
            {
                backgroundWidget.alpha = 1;
            }
        }

        /// <summary>
        /// Finds the sub-quest view for the id and enables the first collider found in its
        /// children. If no view has the id, it logs a warning and stops.
        /// </summary>
        public void WhitelistEntry(string questId)
        {
            QuestLogSubQuestView view = FindSubQuestView(questId);
            if (view == null)
            {
                logger.Warn("Attempting to whitelist a quest entry that is not active");
                return;
            }

            EnsureVisiblity(view);

            view.GetComponentInChildren<Collider>().enabled = true;
        }

        private void EnsureVisiblity(QuestLogSubQuestView view)
        {
        }

        /// <summary>
        /// Returns the transform of the sub-quest's button collider, or null when no view has the
        /// id.
        /// </summary>
        public Transform GetEntry(string questId)
        {
            QuestLogSubQuestView result = FindSubQuestView(questId);
            if (result != null)
            {
                EnsureVisiblity(result);
                return result.ButtonCollider.transform;
            }

            return null;
        }

        public void UpdateEntryClipping()
        {
        }

        public bool IsSubQuestSelected(string questId)
        {
            QuestLogSubQuestView subQuestView = FindSubQuestView(questId);
            return subQuestView != null && subQuestView.Selected;
        }

        /// <summary>
        /// Marks the first matching sub-quest in every chain as selected and plays that chain's
        /// selected animation; other selections are left as they are. When several chains match,
        /// the view from the last one is returned. Returns null when none match.
        /// </summary>
        public QuestLogSubQuestView SelectQuest(string questId)
        {
            QuestLogSubQuestView result = null;
            QuestLogSubQuestView selectedView = null;

            foreach (QuestLogSubQuestChainView subQuestChainView in subQuestChainViews)
            {
                result = null;

                foreach (QuestLogSubQuestView subQuestView in subQuestChainView.SubQuestViews)
                {
                    if (subQuestView.Model.Def.Id == questId)
                    {
                        result = subQuestView;
                        subQuestView.Selected = true;
                        break;
                    }
                }

                if (result != null)
                {
                    selectedView = result;
                    subQuestChainView.PlaySelected();
                }
            }

            return selectedView;
        }

        /// <summary>
        /// Deselects every sub-quest. A chain's deselected animation plays only if at least one of
        /// its sub-quests was selected beforehand.
        /// </summary>
        public void DeselectSubQuests()
        {
            bool deSelectSubChain = false;

            foreach (QuestLogSubQuestChainView subQuestChainView in subQuestChainViews)
            {
                deSelectSubChain = false;

                foreach (QuestLogSubQuestView subQuestView in subQuestChainView.SubQuestViews)
                {
                    deSelectSubChain |= subQuestView.Selected;
                    subQuestView.Deselected();
                }

                if (deSelectSubChain)
                {
                    subQuestChainView.PlayDeselected();
                }
            }
        }

        /// <summary>
        /// Stops at the first sub-quest with the id, whether or not it was selected. Only a
        /// selected one is deselected and its chain animated.
        /// </summary>
        public void DeselectSubQuest(string questId)
        {
            foreach (QuestLogSubQuestChainView subQuestChainView in subQuestChainViews)
            {
                foreach (QuestLogSubQuestView subQuestView in subQuestChainView.SubQuestViews)
                {
                    if (subQuestView.Model.Def.Id == questId)
                    {
                        if (subQuestView.Selected)
                        {
                            subQuestView.Deselected();
                            subQuestChainView.PlayDeselected();
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the scroll view on for the layout reposition and position reset, then lets
        /// TryEnableScrollView decide whether it stays on.
        /// </summary>
        public void RepositionScrollView()
        {
            scrollView.enabled = true;
            scrollContainerLayout.repositionNow = true;
            scrollView.ResetPosition();
            TryEnableScrollView();
        }

        public void RepositionLayout()
        {
            scrollContainerLayout.Reposition();
        }

        /// <summary>
        /// Linear search across all chains; returns the first match.
        /// </summary>
        public QuestLogSubQuestView FindSubQuestView(string questId)
        {
            foreach (QuestLogSubQuestChainView subQuestChainView in subQuestChainViews)
            {
                foreach (QuestLogSubQuestView subQuestView in subQuestChainView.SubQuestViews)
                {
                    if (subQuestView.Model.Def.Id == questId)
                    {
                        return subQuestView;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Enabled only above MAX_CHAINS_BEFORE_SCROLL active chains: three leaves scrolling off,
        /// four turns it on.
        /// </summary>
        public void TryEnableScrollView()
        {
            scrollView.enabled = ActiveSubQuestChainViews.Count > MAX_CHAINS_BEFORE_SCROLL;
        }
    }
}
