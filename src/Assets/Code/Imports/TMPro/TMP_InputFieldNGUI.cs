/*
 * Extends the TextMeshPro input field with placeholder-like default text. The default is taken
 * from the field's first non-empty text. Selecting the field clears it when it still shows the
 * default, and deselecting an empty field restores the default. Deselect also clears NGUI's
 * selected object when it points at this field.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TMPro {
	public class TMP_InputFieldNGUI : TMP_InputField {
		private string defaultText;
		
		public string DefaultText {
			get {
				// While text is empty, the default stays unset and is recaptured on the next read.
				if (String.IsNullOrEmpty(defaultText)) {
					defaultText = text;
				}
				return defaultText;
			}
			set {
				defaultText = value;
				ResetTextField();
			}
		}
		
		public void ResetTextField() {
			text = DefaultText;
			textComponent.text = DefaultText;
		}

		public bool IsEmpty {
			get {
				// Whitespace-only input counts as empty.
				return (
					string.IsNullOrEmpty(text) || text.All(char.IsWhiteSpace)
				);
			}
		}
		
		public bool IsDefaultText {
			get { 
				return string.Equals(text, DefaultText);
			}
		}
		
		public void ClampToCharLimit(int charLimit) {
			if (text.Length > charLimit) {
				text = text.Substring(0, charLimit);
			}
		}
		
		public void OnSelect(bool isSelect) {
			if (isSelect) {
				if (IsDefaultText) {
					text = string.Empty;
				}
				
				ActivateInputField();
			}
		}
		
		public override void OnDeselect(BaseEventData eventData) {
			if (UICamera.selectedObject == gameObject) {
				UICamera.selectedObject = null;
			}

			base.OnDeselect (eventData);
			
			if (string.IsNullOrEmpty(text)) {
				ResetTextField();
			}
		}
		
		public void OnDrag() {}
	}
}
