using Kitty.Managers;
using Kitty.UI.State;
using UnityEngine;
using System;
using Core;
using Kitty.GameStates;

namespace Kitty.UI.Tooltips
{
    /// <summary>
    /// Base class for tooltips.
    /// 
    /// Tooltips are positioned near a targetTransform.
    /// </summary>
    [RequireComponent(typeof(UIWidget))]
    public abstract class BaseTooltip : MonoBehaviour
    {
        [SerializeField]
        protected UIStateController noseUIStateController;

        protected Transform cachedTransform;
        protected Transform targetTransform;
        protected UIWidget widget;
        protected UIPanel overlayContainerPanel;
        protected TooltipManager.TooltipShowSide showSide;

        protected PropertyContainer data;

        // event to notify external classes when the tooltip has been shown and is available for interaction.
        public System.Action TooltipShownEvent;

        // event to notify external classes when the tooltip has been hidden and will be deactivated / destroyed.
        public System.Action TooltipHiddenEvent;

        public Transform CachedTransform
        {
            get { return cachedTransform; }
        }

        public UIWidget Widget
        {
            get { return widget; }
        }

        public Transform TargetTransform
        {
            get {
                return targetTransform;
            }
            set {
                targetTransform = value;
            }
        }

        /// <summary>
        ///  API to pass in derivative classes of PropertyContainer. This way classes can define themselves and they can be used
        ///  in a type safe manner within BaseTooltip and derived classes.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool Init(PropertyContainer data)
        {
            // Stored first because ValidateAndCacheData overrides read this.data.
            this.data = data;

            cachedTransform = transform;

            if (!ValidateAndCacheData())
            {
                return false;
            }

            widget = GetComponent<UIWidget>();
            if (widget == null)
            {
                return false;
            }

            this.overlayContainerPanel = KittyGameStateController.Instance.OverlayContainer.GetComponent<UIPanel>();

            // Kept active but at zero scale so it can be positioned without being seen until Show
            // restores the scale.
            this.transform.localScale = Vector3.zero;

            if (this.noseUIStateController != null)
            {
                // State names must match the enum names TOP, BOTTOM, LEFT and RIGHT.
                this.noseUIStateController.ChangeState(this.showSide.ToString());
            }

            // Positioned once before the first visible frame.
            this.UpdatePosition();

            return true;
        }

        public virtual void Preshow()
        { 

        }

        public virtual void Show()
        {
            // Scale is restored at end of frame. Dispose cancels the call, so a tooltip hidden in
            // the same frame never pops up.
            DelayedCallController.WaitForEndOfFrame(ShowInternal);
        }

        private void ShowInternal()
        {
            this.transform.localScale = Vector3.one;

            OnShowComplete();

        }

        /// <summary>
        /// Update tooltip positioning every frame because anything could happen to the target transform
        /// </summary>
        public virtual void LateUpdate()
        {
            this.UpdatePosition();
        }

        public virtual void Hide()
        {
            // hide, cleanup
            this.OnHideComplete();
        }

        public virtual void Dispose()
        {
            // Drops every subscriber, including TooltipManager's. TooltipManager re-adds its
            // handler on each activation.
            this.TooltipShownEvent = null;
            this.TooltipHiddenEvent = null;
            DelayedCallController.CancelCall(ShowInternal);
        }

        protected virtual bool ValidateAndCacheData()
        {
            if (data == null)
            {
                return false;
            }

            if (!data.TryGet("targetTransform", out targetTransform) || targetTransform == null)
            {
                return false;
            }

            var showSideProperty = data.GetProperty("showSide");
            if (showSideProperty == null)
            {
                return false;
            }

            // The value must be a boxed TooltipShowSide, as ShowTooltip adds it; any other type
            // throws InvalidCastException.
            showSide = (TooltipManager.TooltipShowSide)showSideProperty.Value;

            return true;
        }

        /// <summary>
        /// Target transforms that have exact same size and position of the current tooltip, will see the tooltip overlap them.
        /// There is no way to stop that from happening. Positioning a tooltip on top of a target will result in cascade errors 
        /// if the target is the source of the tooltip or something else.
        /// </summary>
        public virtual void UpdatePosition()
        {
            // targetBounds holds this tooltip's bounds and currentBounds holds the target's.
            Bounds targetBounds = NGUIMath.CalculateAbsoluteWidgetBounds(this.CachedTransform);
            Bounds currentBounds = NGUIMath.CalculateAbsoluteWidgetBounds(this.targetTransform);

            Vector3 targetbounds = currentBounds.center;
            // With a Top pivot the position is the tooltip's top edge. Adding half its height
            // centres it on the target. Example: target centre y 0, tooltip height 40: y becomes
            // 20, so the tooltip spans 20 to -20.
            if (this.Widget.pivot == UIWidget.Pivot.Top)
            {
                targetbounds.y += targetBounds.extents.y;
            }

            switch (this.showSide)
            {
                case TooltipManager.TooltipShowSide.TOP:
                    // Edges touch. Example with a centre pivot: target half-height 30, tooltip
                    // half-height 20: centre moves up 50, so the tooltip's bottom sits at 30, the
                    // target's top.
                    targetbounds.y = targetbounds.y + (currentBounds.extents.y + targetBounds.extents.y);
                    break;
                case TooltipManager.TooltipShowSide.BOTTOM:
                    targetbounds.y = targetbounds.y - (currentBounds.extents.y + targetBounds.extents.y);
                    break;
                case TooltipManager.TooltipShowSide.LEFT:
                    targetbounds.x = targetbounds.x - (currentBounds.extents.x + targetBounds.extents.x);
                    break;
                case TooltipManager.TooltipShowSide.RIGHT:
                    targetbounds.x = targetbounds.x + (currentBounds.extents.x + targetBounds.extents.x);
                    break;
            }

            // Uses NGUI panel corner order: 0 bottom-left, 1 top-left, 3 bottom-right.
            Vector3[] corners = this.overlayContainerPanel.worldCorners;
            float tooltipTop = widget.pivot == UIWidget.Pivot.Top ? targetbounds.y : targetbounds.y + targetBounds.extents.y;
            // With a Top pivot the bottom edge is a full height below the position.
            float tooltipBottom = widget.pivot == UIWidget.Pivot.Top ? targetbounds.y - (targetBounds.extents.y * 2) : targetbounds.y - targetBounds.extents.y;
            float tooltipLeft = targetbounds.x - targetBounds.extents.x;
            float tooltipRight = targetbounds.x + targetBounds.extents.x;

            // Check if tooltip is going off screen.
            if (tooltipTop > corners[1].y)
            {
                // tooltip bounds extend above max - move down.
                targetbounds.y = targetbounds.y - (tooltipTop - corners[1].y);
            }
            else if (tooltipBottom < corners[0].y)
            {
                // tooltip bounds extends down below minimum - move up.
                targetbounds.y = targetbounds.y + (corners[0].y - tooltipBottom);
            }

            // Vertical and horizontal clamps are independent. Example: panel x from -100 to 100
            // and tooltip left at -110: shifted right by 10. A tooltip wider than the panel gets
            // only its left edge aligned.
            if (tooltipLeft < corners[0].x)
            {
                // tooltip bounds extend left of the min - move right.
                targetbounds.x = targetbounds.x + (corners[0].x - tooltipLeft);
            }
            else if (tooltipRight > corners[3].x)
            {
                // tooltip bounds extend right of the max - move left.
                targetbounds.x = targetbounds.x - (tooltipRight - corners[3].x);
            }

            // z is taken from the target's centre.
            cachedTransform.position = targetbounds;
        }

        protected void OnShowComplete()
        {
            if (TooltipShownEvent != null)
            {
                TooltipShownEvent();
            }
        }

        protected void OnHideComplete()
        {
            if (TooltipHiddenEvent != null)
            {
                TooltipHiddenEvent();
            }

            // Runs after the event so subscribers are called before Dispose clears them.
            Dispose();
        }
    }
}
