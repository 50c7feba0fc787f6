/*
 * Init reads everything from the property container it is given: the button count (default 1), the
 * optional close callback, the texts and the button styles. It also wires the click handlers. A
 * chosen callback is not run directly: Choose stores it in callbackToCallOnHidden and then calls
 * Hide. Because Choose and the close handler both check Showing, only the first choice made while
 * the popup is visible takes effect.
 */
using System;
using Core;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.UI.Popup
{
	/// <summary>
	/// The "generic" popup: a title, a body text and one or two buttons ("numButtons"), each with its text and style
	/// ("button1Text", "button1Style", ...). Button 1 calls the popup's cta callback, button 2 its cancel callback;
	/// the close button and a tap on the veil call the optional "closeButtonCallback" (an Action) and neither of the two.
	/// Every choice hides the popup.
	/// </summary>
	public class GenericPopup : BasePopup
	{
		/// <summary>
		/// Names must match state names on a button's UIStateController; a style with no matching
		/// state leaves the button as it was.
		/// </summary>
		public enum ButtonStyle
		{
			Neutral,
			Positive,
			Negative,
			Blue
		}

		[SerializeField] private TMPro.TextMeshPro titleLabel;
		[SerializeField] private TMPro.TextMeshPro bodyLabel;
		[SerializeField] private UIButton button1;
		[SerializeField] private TMPro.TextMeshPro button1Label;
		[SerializeField] private UIStateController button1StyleController;
		[SerializeField] private UIButton button2;
		[SerializeField] private TMPro.TextMeshPro button2Label;
		[SerializeField] private UIStateController button2StyleController;
		[SerializeField] private UIButton closeButton;

		private Action closeButtonCallback;

		public override void Init(PopupDef popupDef, Action<BasePopup> ctaCallback, Action<BasePopup> cancelCallback, PropertyContainer properties)
		{
			base.Init(popupDef, ctaCallback, cancelCallback, properties);

			// Convert accepts any convertible value, such as a long 2 or the string "2". A value
			// of 0 hides both buttons, 1 shows only button 1, and 2 or more shows both.
			int numButtons = properties.ContainsKey("numButtons") ? Convert.ToInt32(properties.Get<object>("numButtons")) : 1;
			closeButtonCallback = properties.ContainsKey("closeButtonCallback") ? properties.Get<Action>("closeButtonCallback") : null;

			SetText(titleLabel, "titleText");
			SetText(bodyLabel, "bodyText");

			SetUpButton(button1, button1Label, button1StyleController, numButtons >= 1, "button1Text", "button1Style", OnButton1Clicked);
			SetUpButton(button2, button2Label, button2StyleController, numButtons >= 2, "button2Text", "button2Style", OnButton2Clicked);
			if (closeButton != null)
			{
				EventDelegate.Set(closeButton.onClick, OnCloseButtonClicked);
			}
		}

		public void OnButton1Clicked()
		{
			Choose(ctaCallback);
		}

		public void OnButton2Clicked()
		{
			Choose(cancelCallback);
		}

		public void OnCloseButtonClicked()
		{
			// Ignored when the popup is not showing, so the close callback cannot run a second
			// time after the popup starts hiding.
			if (!Showing)
			{
				return;
			}
			if (closeButtonCallback != null)
			{
				closeButtonCallback();
			}
			// Passing null means neither the cta nor the cancel callback is stored.
			Choose(null);
		}

		protected override void OnVeilClicked()
		{
			OnCloseButtonClicked();
		}

		public override void HandleBackButton()
		{
			// Back acts as close only when the popup may be closed by the veil; otherwise back is
			// ignored.
			if (CloseOnVeilClick)
			{
				OnCloseButtonClicked();
			}
		}

		private void Choose(Action<BasePopup> callback)
		{
			if (!Showing)
			{
				return;
			}
			// Stored before Hide, so the callback is in place when hiding begins.
			callbackToCallOnHidden = callback;
			Hide();
		}

		private void SetText(TMPro.TextMeshPro label, string key)
		{
			if (label == null)
			{
				return;
			}
			string text;
			// A missing key empties the label rather than leaving earlier text.
			label.text = properties.TryGet<string>(key, out text) ? text : string.Empty;
		}

		private void SetUpButton(UIButton button, TMPro.TextMeshPro label, UIStateController styleController, bool shown, string textKey, string styleKey, EventDelegate.Callback onClick)
		{
			if (button == null)
			{
				return;
			}
			// Buttons beyond numButtons are deactivated and get no handler or text.
			button.gameObject.SetActive(shown);
			if (!shown)
			{
				return;
			}
			EventDelegate.Set(button.onClick, onClick);
			SetText(label, textKey);
			if (styleController != null)
			{
				// A missing style falls back to Neutral.
				ButtonStyle style = properties.ContainsKey(styleKey) ? properties.Get<ButtonStyle>(styleKey) : ButtonStyle.Neutral;
				if (styleController.HasState(style.ToString()))
				{
					styleController.ChangeState(style.ToString());
				}
			}
		}
	}
}
