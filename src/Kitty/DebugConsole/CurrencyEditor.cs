/*
 * A debug row for editing one currency balance. Init finds the input field and its child texts and
 * reads the currency type from config. It then enters Default, which shows the current balance as
 * placeholder text. When a value is submitted, OnUpdateValue moves the balance to the typed amount
 * by consuming or adding the difference. It then reports the currency type as a changed path and
 * deactivates the field. Init must run before OnUpdateValue.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Kitty.DataModel;
using Core;

namespace Kitty.DebugConsole
{
    //this editor is used primarily for soft and hard currency
    public class CurrencyEditor : BaseValueEditor
    {
        /// <summary>
        /// Unknown is the field's initial value, so the first SetState(Default) in Init gets past
        /// the equality guard.
        /// </summary>
        public enum States
        {
            Unknown,
            Default,
            Editing,
        }

        //references
        //1. input field obj (to switch states b/w)
        //2. input field text
        //3. placeholder text to display
        //4. currency type
        private InputField inputField;
        private Text placeholderText;
        private Text inputFieldText;
        private string currencyType;
        private States state;

        public CurrencyEditor() : base()
        {
        }

        public override void Init(JSONObject configJson, Action<string> stateChangedCallback)
        {
            base.Init(configJson, stateChangedCallback);

            inputField = GameObjectUtils.FindChildComponent<InputField>(this.transform, "InputField");
            inputFieldText = GameObjectUtils.FindChildComponent<Text>(this.transform, "InputField/Text");
            placeholderText = GameObjectUtils.FindChildComponent<Text>(this.transform, "InputField/Placeholder");
            currencyType = JSONUtils.String(configJson, "currency-type", String.Empty);
            //evaluate the current state
            SetState(States.Default);
        }

        /// <summary>
        /// Example: with a balance of 120, typing 100 gives a delta of -20, so 20 is consumed;
        /// typing 150 gives +30, so 30 is added with "soft" passed as the source. Empty or
        /// non-integer text, or a delta of 0, returns early and leaves the field active.
        /// </summary>
        public void OnUpdateValue()
        {
            if (String.IsNullOrEmpty(inputFieldText.text))
            {
                return;
            }

            int inputValue;
            if (!Int32.TryParse(inputFieldText.text, out inputValue))
            {
                return;
            }

            int currentBalance = PlayerModel.Instance.CurrencyBalance(currencyType, null);
            int delta = inputValue - currentBalance;
            if (delta == 0)
            {
                return;
            }

            if (delta < 0)
            {
                PlayerModel.Instance.CurrencyConsume(currencyType, Mathf.Abs(delta), null).Apply();
            }
            else
            {
                PlayerModel.Instance.CurrencyAdd(currencyType, delta, "soft", false, null).Apply();
            }

            // The currency type serves as the changed path; DebugConsole collects these paths and
            // forwards them when it is hidden.
            DispatchStateChangedEvent(currencyType);
            //mark the input field as inactive
            inputField.DeactivateInputField();
        }

        /// <summary>
        /// The equality guard means re-entering the current state has no effect. Entering Editing
        /// changes nothing but the state value.
        /// </summary>
        private void SetState(States newState)
        {
            if (state == newState)
            {
                return;
            }

            state = newState;
            switch (newState)
            {
                case States.Default:
                    if (PlayerModel.Instance.IsCurrency(currencyType))
                    {
                        // The balance is read once, at the moment Default is entered.
                        placeholderText.text = PlayerModel.Instance.CurrencyBalance(currencyType, null).ToString();
                    }
                    else
                    {
                        placeholderText.text = "Missing Data";
                    }
                    break;
                case States.Editing:
                    break;
            }
        }

        /// <summary>
        /// DebugConsole.SelectTab calls this on every item's editor, hidden or shown, whenever a
        /// tab is selected.
        /// </summary>
        public override void Reset()
        {
            inputField.DeactivateInputField();
        }
    }
}
