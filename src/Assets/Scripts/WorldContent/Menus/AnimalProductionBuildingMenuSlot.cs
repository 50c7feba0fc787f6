/*
 * Presents one production slot in a building menu: its UI state, countdown, reward quantity, rush
 * cost and unlock cost, plus a Rushed event. Callers push values through setter-only properties
 * and SetState, which records the state name so a tap can check it. A tap plays the bounce
 * animation and raises Rushed only in the InProduction state. On the first SetUnlockData call the
 * unlock cost label's authored text is captured as a format template, and every call fills that
 * template. ContainsPoint tests a point against the slot's absolute widget bounds.
 */
using System;

using Kitty.UI.State;
using Kitty.Utils;

using UnityEngine;


namespace Kitty.GameStates.World
{
    public class AnimalProductionBuildingMenuSlot : MonoBehaviour
    {
        /// <summary>
        /// State names passed to uiStateController through SetState; OnClick compares the current
        /// state against UI_STATE_IN_PRODUCTION.
        /// </summary>
        public const string UI_STATE_IN_PRODUCTION = "InProduction";
        public const string UI_STATE_READY = "Ready";
        public const string UI_STATE_UNFILLED = "Unfilled";
        public const string UI_STATE_FILLED = "Filled";
        public const string UI_STATE_LOCKED = "Locked";

        /// <summary>
        /// Localization key for the rush cost text; its {0} token is replaced by the cost.
        /// </summary>
        private const string RUSH_COST_TAG = "Production_Rush_Cost";


        #region Serialized Fields

        [Header("UI Variables")]
        [Tooltip("UI controller for the locked state")]
        [SerializeField] private UIStateController uiStateController;

        [Tooltip("Text replaced with the remaining time")]
        [SerializeField] private TMPro.TextMeshPro timerText;

        [Tooltip("Text replaced with the rush cost")]
        [SerializeField] private TMPro.TextMeshPro rushCostText;

        [Tooltip("Text replaced with the unlock cost")]
        [SerializeField] private TMPro.TextMeshPro unlockCostText;
        /// <summary>
        /// Not serialized, and null until the first SetUnlockData call copies unlockCostText's
        /// authored text into it. Later calls reuse it, so the template is never replaced by
        /// already-filled text.
        /// </summary>
        private string unlockCostTextFormat = null;

        [Tooltip("Text replaced with the reward quantity")]
        [SerializeField] private TMPro.TextMeshPro rewardQuantityText;

        [Tooltip("Bounce-on-tap animation")]
        [SerializeField] private Animation bounceAnimation;

        [Tooltip("Box Collider")]
        [SerializeField] private BoxCollider boxCollider;

        #endregion

        #region Fields

        /// <summary>
        /// Set only by SetState. It is null until the first SetState call, so a tap before then
        /// never rushes.
        /// </summary>
        private string currentState;

        #endregion

        #region Properties

        /// <summary>
        /// The empty default delegate lets Rush raise the event without a null check.
        /// </summary>
        public event EventHandler Rushed = delegate { };


        public void SetState(string state)
        {
            currentState = state;
            uiStateController.ChangeState(state);
        }

        private void OnClick()
        {
            if (bounceAnimation != null)
            {
                bounceAnimation.Play();
            }

            // Taps in any other state only play the bounce.
            if (CurrentState == UI_STATE_IN_PRODUCTION)
            {
                Rush();
            }
        }

        public TimeSpan TimeRemaining
        {
            set
            { 
                // Formats the remaining time through the countdown localization key, with the
                // TimeSpan as the argument.
                timerText.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", value);
            }
        }

        public int RewardQuantity
        {
            set
            {
                // hide the _#x label if the reward quantity is 1
                if (value == 1)
                {
                    rewardQuantityText.gameObject.SetActive(false);
                }
                else
                {
                    rewardQuantityText.gameObject.SetActive(true);
                    // For example, a quantity of 3 replaces {QUANTITY} in the localized text with
                    // 3.
                    rewardQuantityText.text = LocalizationUtils.Get("quantity-required", new System.Collections.Generic.Dictionary<string, string>() { {"{QUANTITY}",value.ToString() } });
                }
            }
        }

        public int RushCost
        {
            set
            {
                // A zero cost shows the localized free text instead of a number. For example, 25
                // fills {0} in the rush-cost string with 25.
                if (value == 0)
                {
                    rushCostText.text = LocalizationUtils.Get("cost-free");
                }
                else
                {
                    rushCostText.text = LocalizationUtils.Get(RUSH_COST_TAG, new System.Collections.Generic.Dictionary<string, string>() { { "{0}", value.ToString() } });
                }
            }
        }

        public void SetUnlockData(int softCurrencyAmount, int premiumCurrencyAmount)
        {
            if (unlockCostTextFormat == null)
            {
                unlockCostTextFormat = unlockCostText.text; // Store the initial format if this is the first call.
            }

            // The icon follows whether the soft amount is non-zero, while the amount shown follows
            // whether it is positive. For example, (150, 5) shows 150 with the soft icon, and (0,
            // 5) shows 5 with the hard icon.
            string unlockCostTextureName = softCurrencyAmount != 0 ? "soft-currency-icon" : "hard-currency-icon";
            // Argument 0 is the amount and argument 1 is the icon name, so the authored label text
            // must refer to them by those indices.
            unlockCostText.text = string.Format(unlockCostTextFormat, softCurrencyAmount > 0 ? softCurrencyAmount : premiumCurrencyAmount, unlockCostTextureName);
        }

        public bool ContainsPoint(Vector3 point)
        {
            // Uses NGUI's absolute bounds of the widgets under this transform; the BoxCollider is
            // not consulted.
            return NGUIMath.CalculateAbsoluteWidgetBounds(CachedTransform).Contains(point);
        }

        public void Rush()
        {
            // Raised without any state check; only OnClick applies the InProduction check.
            Rushed(this, EventArgs.Empty);
        }

        #endregion

        public Transform CachedTransform
        {
            get
            {
                // Looks up the transform on first access and reuses the cached value afterwards.
                if (cachedTransform == null)
                {
                    cachedTransform = gameObject.transform;
                }
                return cachedTransform;
            }
        }

        private Transform cachedTransform;


        public string CurrentState
        {
            get { return currentState; }
        }

        public BoxCollider BoxCollider
        {
            get { return boxCollider; }
            set { boxCollider = value; }
        }
    }
}
