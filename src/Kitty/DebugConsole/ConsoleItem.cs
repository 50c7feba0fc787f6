using System;
using UnityEngine;
using UnityEngine.UI;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// One item of a debug console tab, made from its config in Data/DebugConsole: "name" (shown in its NameText),
	/// "type" ("method": a button running a console method; "bool", "string", "int", "float": a console property;
	/// "currency": a currency balance) and the keys its editor reads. The item's editor is the child editor named as
	/// the type (the other editors are switched off); without one, the editor for the type is added (a currency editor
	/// hears the end of its input field's editing).
	/// </summary>
	public class ConsoleItem : MonoBehaviour
	{
		private TabItem owner;
		private BaseValueEditor baseValueEditor;

		public TabItem Owner
		{
			get { return owner; }
		}

		public BaseValueEditor BaseValueEditor
		{
			get { return baseValueEditor; }
		}

		public string ItemType { get; private set; }

		public void Init(TabItem owner, JSONObject itemJson, Action<string> stateChangedCallback)
		{
			this.owner = owner;
			string itemName = Core.JSONUtils.String(itemJson, "name", string.Empty);
			ItemType = Core.JSONUtils.String(itemJson, "type", "method");
			name = "Item-" + itemName;

			Transform nameText = transform.Find("NameText");
			Text label = nameText != null ? nameText.GetComponent<Text>() : null;
			if (label != null)
			{
				label.text = itemName;
			}

			baseValueEditor = null;
			foreach (BaseValueEditor editor in GetComponentsInChildren<BaseValueEditor>(true))
			{
				bool chosen = baseValueEditor == null && string.Equals(editor.gameObject.name, ItemType, StringComparison.OrdinalIgnoreCase);
				if (chosen)
				{
					baseValueEditor = editor;
				}
				if (editor.gameObject != gameObject)
				{
					editor.gameObject.SetActive(chosen);
				}
			}
			if (baseValueEditor == null)
			{
				baseValueEditor = AddEditor(ItemType);
			}
			baseValueEditor.Init(itemJson, stateChangedCallback);
		}

		private BaseValueEditor AddEditor(string type)
		{
			switch (type)
			{
				case "currency":
					CurrencyEditor currencyEditor = gameObject.AddComponent<CurrencyEditor>();
					GetComponentInChildren<InputField>(true).onEndEdit.AddListener(text => currencyEditor.OnUpdateValue());
					return currencyEditor;
				case "bool":
				case "string":
				case "int":
				case "float":
					return gameObject.AddComponent<PropertyEditor>();
				default:
					return gameObject.AddComponent<MethodEditor>();
			}
		}
	}
}
