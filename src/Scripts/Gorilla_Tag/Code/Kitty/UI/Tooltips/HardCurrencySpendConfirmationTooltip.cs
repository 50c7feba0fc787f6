using Kitty.UI;
using Kitty.UI.Tooltips;
using Core;
using System;
using UnityEngine;
using Kitty.UI.State;

namespace Kitty.UI.Tooltips
{
    /// <summary>
    /// Simple tooltip with a confirm button. Upon pressing the confirm button,
    /// a callback will be invoked. The tooltip will also close upon any other press.
    /// </summary>
    public class HardCurrencySpendConfirmationTooltip : BaseTooltip
    {
        public const string ASSET_ID = "HCSpendConfirmationTooltip";
        public const string CONFIRMED_CALLBACK_KEY = "confirmedCallback";

        [SerializeField]
        private UIButton confirmButton;
        [SerializeField]
        private MenuTransition menuTransition;

        private Action confirmButtonClickedCallback;

        public override bool Init(PropertyContainer data)
        {
            if (!base.Init(data))
            {
                return false;
            }

            // Any press outside this tooltip dismisses it. The handler is removed in Dispose or on
            // the first dismissing press.
            UICamera.onPress += OnPress;

            return true;
        }

        public override void Dispose()
        {
            base.Dispose();

            UICamera.onPress -= OnPress;
        }

        public void OnConfirmButtonClicked()
        {
            // Never null here: ValidateAndCacheData rejects a missing or null callback, so Init
            // fails and the tooltip is never shown.
            this.confirmButtonClickedCallback();
            Hide();
        }

        public override void Show()
        {
            // Since we are using a MenuTransition, we need the tooltip to remain visible so that
            // the animations can be seen.
            this.transform.localScale = Vector3.one;
            this.menuTransition.TransitionIn(this.OnShowComplete);
        }

        public override void Hide()
        {
            // TooltipHiddenEvent fires, and Dispose runs, only when the out-transition finishes.
            // Until then TooltipManager still treats this tooltip as active.
            this.menuTransition.TransitionOut(this.OnHideComplete);
        }

        protected override bool ValidateAndCacheData()
        {
            if (!base.ValidateAndCacheData())
            {
                return false;
            }

            // The callback is required. Without it Init returns false and TooltipManager
            // deactivates the instance.
            if (!data.TryGet(CONFIRMED_CALLBACK_KEY, out confirmButtonClickedCallback) || confirmButtonClickedCallback == null)
            {
                return false;
            }

            return true;
        }

        private void OnPress(GameObject go, bool state)
        {
            // Presses on the tooltip or its confirm button do not dismiss it. The button's own
            // click handler confirms and hides.
            if (go == gameObject || go == confirmButton.gameObject)
                return;

            // Unsubscribed at once so more presses during the out-transition do not call Hide
            // again.
            UICamera.onPress -= OnPress;
            Hide();
        }

        public override void LateUpdate()
        {
            // This tooltip follows its target only while animating. Once settled its position
            // stays fixed, unlike BaseTooltip, which repositions every frame.
            if (this.menuTransition.IsPlaying)
            {
                this.UpdatePosition();
            }
        }
    }
}
