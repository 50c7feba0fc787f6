using System;
using UnityEngine;

namespace Kitty.GameStates.World
{
    /// <summary>
    /// The sell or trash button on the storage building item details accordion 
    /// </summary>
    public class StorageBuildingSellTrashButton : MonoBehaviour
    {
        #region Editor Params
        [Header("UI Variables")]
        [Tooltip("The button object itself.")]
        [SerializeField]
        private UIButton buttonObject;

        [Tooltip("Label that will be updated with the quantity of items sold when in the \"Sell\" state.")]
        [SerializeField]
        private TMPro.TextMeshPro sellQuantityLabel;

        [Tooltip("Label that will be updated with the total value of items sold when in the \"Sell\" state.")]
        [SerializeField]
        private TMPro.TextMeshPro sellValueLabel;

        [Tooltip("Label that will be updated with the quantity of items sold when in the \"Trash\" state.")]
        [SerializeField]
        private TMPro.TextMeshPro trashQuantityLabel;

        [SerializeField]
        private Kitty.UI.State.UIStateController stateController;
        #endregion

        /// <summary>
        /// Prefix for the value label: an inline coin sprite, then larger, lowered text for the
        /// number.
        /// </summary>
        public const string SELL_RICH_TEXT = "<size=100%><sprite=\"TextInLine\" name=\"soft-currency-icon\"> <size=150%><voffset=-.1em>";
        
        private bool interactable = false;
        private State currentState = State.Sell;
        private long quantity;
        private long sellValue;

        public enum State
        {
            Sell,
            Trash
        }

        #region Events
        public event Action<StorageBuildingSellTrashButton> SellClicked;
        public event Action<StorageBuildingSellTrashButton> TrashClicked;
        #endregion

        #region Properties

        /// <summary>
        /// Enables or disables the button
        /// </summary>
        public bool Interactable
        {
            get
            {
                return interactable;
            }
            set
            {
                interactable = value;
                // Acts on the UIButton found on this GameObject each time the value is set.
                GetComponent<UIButton>().isEnabled = value;
            }
        }

        /// <summary>
        /// Current state of the button
        /// </summary>
        public State CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                currentState = value;
                // The enum name is the controller state, so the controller needs states named
                // "Sell" and "Trash".
                this.stateController.ChangeState(currentState.ToString());
            }
        }

        /// <summary>
        /// Sets the quantity (if positive) or sets the quantity to -1 to signal that all items should be sold/trashed
        /// </summary>
        public long Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                quantity = value;
                // Zero still shows a count; only negative values show the all labels.
                if (value >= 0)
                {
                    sellQuantityLabel.text = Kitty.Utils.LocalizationUtils.Get("sell-x", new System.Collections.Generic.Dictionary<string, string>() { { "{QUANTITY}", value.ToString() } });
                    trashQuantityLabel.text = Kitty.Utils.LocalizationUtils.Get("trash-x", new System.Collections.Generic.Dictionary<string, string>() { { "{QUANTITY}", value.ToString() } });
                }
                else
                {
                    sellQuantityLabel.text = Kitty.Utils.LocalizationUtils.Get("sell-all");
                    trashQuantityLabel.text = Kitty.Utils.LocalizationUtils.Get("trash-all");
                }
            }
        }

        /// <summary>
        /// Sets the sell value of the number of items in this button. The text displayed on the button will be the sell value with a Soft currency icon
        /// </summary>
        public long SellValue
        {
            get
            {
                return sellValue;
            }
            set
            {
                sellValue = value;
                // For example, a value of 120 renders the coin icon followed by 120.
                this.sellValueLabel.text = SELL_RICH_TEXT + sellValue.ToString();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// simulates a button click.
        /// </summary>
        public void PressButton()
        {
            // Only the handler for the current state fires. With no subscriber, the press does
            // nothing.
            if (currentState == State.Sell && SellClicked != null)
            {
                SellClicked(this);
            }
            else if (currentState == State.Trash && TrashClicked != null)
            {
                TrashClicked(this);
            }
        }
        #endregion
    }
}
