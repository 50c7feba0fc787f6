using System;
using UnityEngine.UI;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// A console item bound to the console property named by "property" (starting at "default"): a toggle for a
	/// "bool" item, a text field for the others. Each change is stored in the console's properties.
	/// </summary>
	public class PropertyEditor : BaseValueEditor
	{
		private Toggle toggle;
		private InputField inputField;
		private string propertyName;

		public override void Init(JSONObject configJson, Action<string> stateChangedCallback)
		{
			base.Init(configJson, stateChangedCallback);
			propertyName = Core.JSONUtils.String(configJson, "property", string.Empty);
			string type = Core.JSONUtils.String(configJson, "type", "string");
			DebugConsole console = DebugConsole.Instance;

			toggle = GetComponentInChildren<Toggle>(true);
			inputField = GetComponentInChildren<InputField>(true);
			if (type == "bool")
			{
				console.AddProperty(propertyName, Core.JSONUtils.Boolean(configJson, "default", false));
				if (inputField != null)
				{
					inputField.gameObject.SetActive(false);
				}
				if (toggle != null)
				{
					toggle.gameObject.SetActive(true);
					toggle.SetIsOnWithoutNotify(console.GetConsoleBool(propertyName, false));
					toggle.onValueChanged.RemoveListener(OnToggleChanged);
					toggle.onValueChanged.AddListener(OnToggleChanged);
				}
			}
			else
			{
				console.AddProperty(propertyName, Core.JSONUtils.String(configJson, "default", string.Empty));
				if (toggle != null)
				{
					toggle.gameObject.SetActive(false);
				}
				if (inputField != null)
				{
					inputField.gameObject.SetActive(true);
					inputField.text = console.GetPropertyValue(propertyName);
					inputField.onEndEdit.RemoveListener(OnTextChanged);
					inputField.onEndEdit.AddListener(OnTextChanged);
				}
			}
		}

		public override void Reset()
		{
			if (inputField != null)
			{
				inputField.DeactivateInputField();
			}
		}

		// a click on a bool item (as the player delivers it) flips its toggle
		private void OnClick()
		{
			if (toggle != null && toggle.gameObject.activeSelf)
			{
				toggle.isOn = !toggle.isOn;
			}
		}

		private void OnToggleChanged(bool value)
		{
			DebugConsole.Instance.SetConsoleProperty(propertyName, value);
		}

		private void OnTextChanged(string value)
		{
			DebugConsole.Instance.SetConsoleProperty(propertyName, value);
		}
	}
}
