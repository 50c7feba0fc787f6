/*
 * Shows a short tooltip menu with a main line of text and an optional second line. Init chooses a
 * one-label or two-label UI state depending on whether the sub text is empty, then fills both
 * labels, caches the UIWidget and shows the menu. The auto-close delay is only exposed for callers
 * to read.
 */
using gs;
using gs.log;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class BarkTechTooltip : BaseMenu
    {
        public const string ASSET_ID = "BarkTechToolTip";

        public const string UI_STATE_ONE_LABEL = "OneLabel";
        public const string UI_STATE_TWO_LABELS = "TwoLabels";

        private static Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        [SerializeField]
        private UIStateController uiStateController;
        [SerializeField]
        private TMPro.TextMeshPro mainLabel;
        [SerializeField]
        private TMPro.TextMeshPro subLabel;
        [SerializeField]
        [Tooltip("How long the tooltip will show until auto-closing")]
        private float autoCloseDelay = 2;

        private Transform cachedTransform;
        /// <summary>
        /// Stays null until Init gets past its main-text check, so UiWidget returns null before
        /// that.
        /// </summary>
        private UIWidget uiWidget;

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
        public UIWidget UiWidget
        {
            get
            {
                return uiWidget;
            }
        }
        public float AutoCloseDelay
        {
            get
            {
                return autoCloseDelay;
            }
        }

        public void Init(string mainText, string subText = "")
        {
            base.Init(null);

            // Empty main text logs an error and returns after base.Init but before Show, so the
            // tooltip stays hidden and the labels keep their old text.
            if (string.IsNullOrEmpty(mainText))
            {
                logger.Error("Missing main text.");
                return;
            }

            // For example, Init("Done") uses the default empty sub text and selects OneLabel,
            // while any non-empty sub text selects TwoLabels.
            if (string.IsNullOrEmpty(subText))
            {
                uiStateController.ChangeState(UI_STATE_ONE_LABEL);
            }
            else
            {
                uiStateController.ChangeState(UI_STATE_TWO_LABELS);
            }

            mainLabel.text = mainText;
            subLabel.text = subText;

            uiWidget = GetComponent<UIWidget>();

            Show();
        }
    }
}
