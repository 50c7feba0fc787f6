/*
 * Configures and animates a single narrative speech bubble. Init sets the anchor and cat-icon
 * states and the localized body and footer text, registers its UIPanel with PanelManager and
 * scales the dialog in from zero. Hide scales it back to zero and raises HiddenEvent when that
 * tween completes. Destroying the object is left to whoever handles the event, such as
 * NarrativeSpeechBubbleManager.
 */
using System;
using TMPro;
using Kitty.Managers;
using Kitty.UI.State;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.UI
{
    public class NarrativeSpeechBubble : MonoBehaviour
    {
        public const string ASSET_ID = "NarrativeSpeechBubble";
        public const string DEFAULT_FOOTER_TEXT_ID = "tap-to-continue";
        public const string DEFAULT_ANCHORING = "NE";
        private const string NO_CAT = "NoCat";
        private const string HAS_CAT = "HasCat";

        /// <summary>
        /// Anchor names listed for callers; Init passes anchoringState straight to
        /// anchorStateController without checking it against this list.
        /// </summary>
        public static readonly string[] ANCHOR_TYPES = { "N", "S", "E", "W", "NE", "SE", "SW", "NW", "Center" };

        [SerializeField]
        private GameObject dialogContainer;
        [SerializeField]
        private TextMeshPro bodyTextLabel;
        [SerializeField]
        private TextMeshPro footerTextLabel;
        [SerializeField]
        private UIAsyncTexture catIcon;
        [SerializeField]
        private UIStateController anchorStateController;
        [SerializeField]
        private UIStateController catIconStateController;

        [SerializeField]
        private BoxCollider tapToDismissCollider;

        [SerializeField]
        private float scaleTweenTime = 0.15f;

        public Action<NarrativeSpeechBubble> HiddenEvent;

        public void Init(string bodyTextId, string footerTextId, string anchoringState, bool destroyOnClick, string iconId)
        {
            anchorStateController.ChangeState(anchoringState);

            // A null or empty icon id switches to the NoCat state and leaves catIcon's texture
            // untouched.
            if (string.IsNullOrEmpty(iconId))
            {
                catIconStateController.ChangeState(NO_CAT);
            }
            else
            {
                catIcon.TextureAssetId = iconId;
                catIconStateController.ChangeState(HAS_CAT);
            }

            bodyTextLabel.text = LocalizationUtils.Get(bodyTextId);
            footerTextLabel.text = LocalizationUtils.Get(footerTextId);

            // Register this panel with the PanelManager
            PanelManager.AddPanel(GetComponent<UIPanel>());

            // Scale from zero to full
            dialogContainer.transform.localScale = Vector3.zero;
            LeanTween.scale(dialogContainer, Vector3.one, scaleTweenTime);

            // This only enables or disables the tap collider, so with false the bubble has no tap
            // area to dismiss it.
            DestroyOnClick = destroyOnClick;
        }

        public void Dispose()
        {
            PanelManager.RemovePanel(GetComponent<UIPanel>());
            // Cancels any scale tween still running, including a hide tween that would otherwise
            // raise HiddenEvent.
            LeanTween.cancel(dialogContainer);
        }

        public bool DestroyOnClick
        {
            set { tapToDismissCollider.enabled = value; }
        }

        public void OnClicked()
        {
            Hide();
        }

        public void Hide()
        {
            LeanTween.scale(dialogContainer, Vector3.zero, scaleTweenTime)
                .setOnComplete(OnHidden);
        }

        private void OnHidden()
        {
            if (HiddenEvent != null)
            {
                HiddenEvent(this);
            }
        }
    }
}
