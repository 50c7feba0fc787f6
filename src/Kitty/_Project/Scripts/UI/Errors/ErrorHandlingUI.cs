/*
 * Drives an error popup whose layout is picked through UI state controllers. Callers set Style,
 * the text keys, the icon asset id and the click actions, then call Show. Show calls Refresh,
 * which chooses states, localizes texts and sets icons, before the popup becomes visible. While
 * shown, a coroutine keeps the popup on top each frame until Hide stops it.
 */
using Kitty.Config;
using Kitty.Managers;
using Kitty.UI.Popup;
using Kitty.UI.State;
using Kitty.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.UI.Errors
{
    public class ErrorHandlingUI : BasePopup
    {
        /// <summary>
        /// Each value maps through STYLE_TYPE_STATES to a state name, so adding a value without an
        /// entry there makes Refresh throw KeyNotFoundException.
        /// </summary>
        public enum StyleType
        {
            Symbol,
            Small,
            Large
        }

        public const string ASSET_ID = "ErrorHandlingUI";
        public const string GENERAL_ERROR_TEXT = "error-general";
        public const string CONNECTION_ISSUE_TEXT = "error-connection-issue";
        public const string NO_INTERNET_PRIMARY_TEXT = "error-no-internet-primary";
        public const string MAINTENANCE_PRIMARY_TEXT = "error-maintenance-primary";
        public const string MAINTENANCE_SECONDARY_TEXT = "error-maintenance-secondary";
        public const string MISSING_REQUIRED_ASSETS_TEXT = "error-missing-required-assets";
        public const string CANNOT_REACH_SERVER_TEXT = "error-cannot-reach-server";
        public const string STATE_EXCEPTION_ERROR_TEXT = "error-stateexception-primary";
        public const string UPDATE_ERROR_TEXT = "error-stateupdate-primary";
        public const string SERVER_OOS_ERROR_TEXT = "error-server-oos-primary";

        private const string LARGE_NOTIF_TYPE_TEXT_AND_BUTTON = "TextAndButton";
        private const string LARGE_NOTIF_TYPE_TWO_TEXT_BOXES = "TwoTextBoxes";
        private const string LARGE_NOTIF_TYPE_TEXT_AND_IMAGE = "TextAndImage";

        private static readonly Dictionary<StyleType, string> STYLE_TYPE_STATES = new Dictionary<StyleType, string>()
        {
            {StyleType.Symbol, "SymbolOnly" },
            {StyleType.Small, "SmallNotif" },
            {StyleType.Large, "LargeNotif" }
        };


        #region Editor fields
        [SerializeField]
        private UIStateController styleTypeStateController;

        [SerializeField]
        private UIStateController largeNotifTypeStateController;

        [SerializeField]
        private UIAsyncTexture[] icons;

        [SerializeField]
        private TMPro.TextMeshPro[] primaryTexts;

        [SerializeField]
        private TMPro.TextMeshPro[] secondaryTexts;

        [SerializeField]
        private GameObject[] debugObjects;

        [SerializeField]
        private Collider veilCollider;
        #endregion

        #region Private vars
        private Texture originalIconTexture = null;
        private bool initializedAsPanel = false;
        #endregion

        #region public properties
        /// <summary>
        /// Defaults to Symbol, and Reset leaves it unchanged.
        /// </summary>
        public StyleType Style
        {
            get; set;
        }

        public string IconAssetId
        {
            get; set;
        }

        public string PrimaryText
        {
            get; set;
        }

        public string SecondaryText
        {
            get; set;
        }

        public Action Clicked
        {
            get; set;
        }

        public Action BypassClicked
        {
            get; set;
        }

        /// <summary>
        /// Returning false keeps this popup out of the panel manager's registration.
        /// </summary>
        protected override bool RegisterWithPanelManager
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Public methods
        public void Init()
        {
            base.Init(null, null, null, new Core.PropertyContainer());
        }

        /// <summary>
        /// Refresh runs before base.Show so the popup never appears with stale content.
        /// </summary>
        public override void Show()
        {
            Refresh();
            base.Show();
            // Started by name, because the string overload of StopCoroutine in Hide only stops
            // coroutines that were started by name.
            StartCoroutine("KeepOnTop");
        }

        public override void Hide()
        {
            StopCoroutine("KeepOnTop");
            base.Hide();
        }

        /// <summary>
        /// Clears the content and callbacks but not Style, so the next Show without new values gets
        /// the text-and-image layout, unless SecondaryText is set.
        /// </summary>
        public void Reset()
        {
            IconAssetId = null;
            PrimaryText = null;
            SecondaryText = null;
            Clicked = null;
            BypassClicked = null;
        }

        public void Refresh()
        {
            styleTypeStateController.ChangeState(STYLE_TYPE_STATES[Style]);

            // Picks the large-notification layout. A non-empty SecondaryText gives two text boxes.
            // Otherwise, a set Clicked gives a text and a button, and no Clicked gives a text and
            // an image.
            if (string.IsNullOrEmpty(SecondaryText))
            {
                largeNotifTypeStateController.ChangeState(Clicked != null ? LARGE_NOTIF_TYPE_TEXT_AND_BUTTON : LARGE_NOTIF_TYPE_TEXT_AND_IMAGE);
            }
            else
            {
                largeNotifTypeStateController.ChangeState(LARGE_NOTIF_TYPE_TWO_TEXT_BOXES);
            }

            RefreshTexts();
            RefreshIcon();
        }

        public void OnClicked()
        {
            if(Clicked != null)
            {
                Clicked();
            }
        }

        public void OnBypassClicked()
        {
            if (BypassClicked != null)
            {
                BypassClicked();
            }
        }
        #endregion

        #region Private methods
        private void RefreshTexts()
        {
            string primaryText = LocalizationUtils.Get(PrimaryText) ?? string.Empty;
            // If the secondary lookup yields null, every secondary text shows the primary text
            // instead.
            string secondaryText = LocalizationUtils.Get(SecondaryText) ?? primaryText;

            foreach (var primaryTxt in primaryTexts)
            {
                primaryTxt.text = primaryText;
            }

            foreach (var secondaryTxt in secondaryTexts)
            {
                secondaryTxt.text = secondaryText;
            }
        }

        private void RefreshIcon()
        {
            // originalIconTexture is captured once, from the first icon on the first refresh. It
            // is then restored to every icon whenever IconAssetId is null.
            foreach (var icon in icons)
            {
                if (originalIconTexture == null)
                {
                    originalIconTexture = icon.mainTexture;
                }

                if (IconAssetId != null)
                {
                    icon.TextureAssetId = IconAssetId;
                }
                else
                {
                    // Clearing the asset id before restoring the texture lets the saved default be
                    // shown again.
                    icon.TextureAssetId = null;
                    if (originalIconTexture != null)
                    {
                        icon.mainTexture = originalIconTexture;
                    }
                }
            }

        }

        /// <summary>
        /// Runs once per frame while shown. Making the popup the last sibling keeps it after
        /// anything added since. Re-enabling the veil collider undoes any disabling that happened
        /// in the meantime.
        /// </summary>
        private IEnumerator KeepOnTop()
        {
            while (true)
            {
                transform.SetAsLastSibling();

                veilCollider.enabled = true;

                yield return 0;
            }
        }

        #endregion
    }
}
