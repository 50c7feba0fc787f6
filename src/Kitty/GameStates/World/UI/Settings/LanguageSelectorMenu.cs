/*
 * Builds the language buttons on Init and reacts to a pick. For each language the localization
 * manager reports, Init clones the template into the grid and wires the clone to
 * OnLanguageSelected with that language. A pick changes the current language and raises
 * LanguageChangedEvent only when the language differs, and it closes the menu either way. Dispose
 * destroys the clones and drops subscribers before the base disposal.
 */
using System;
using System.Collections.Generic;
using Kitty.UI;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Settings
{
	/// <summary>
	/// Lists the languages the game has, one button each (made from a template under a grid); picking one makes it the
	/// current language, raises LanguageChangedEvent and closes the menu.
	/// </summary>
	public class LanguageSelectorMenu : BaseMenu
	{
		public const string ASSET_ID = "LanguageSelectorUI";

		[Header("UI Variables")]
		[SerializeField] private UIGrid languageGrid;
		[SerializeField] private UIButton languageButtonTemplate;

		private readonly List<UIButton> languageButtons = new List<UIButton>();

		public event Action LanguageChangedEvent;

		public override void Init(Action onClosedCallback)
		{
			base.Init(onClosedCallback);

			if (languageButtonTemplate == null || languageGrid == null)
			{
				return;
			}
			// Hiding the template before cloning means every clone starts inactive, so each clone
			// is switched on explicitly below.
			languageButtonTemplate.gameObject.SetActive(false);
			foreach (string language in I2.Loc.LocalizationManager.GetAllLanguages())
			{
				UIButton button = UnityEngine.Object.Instantiate<GameObject>(languageButtonTemplate.gameObject).GetComponent<UIButton>();
				button.name = language;
				button.transform.SetParent(languageGrid.transform, false);
				button.gameObject.SetActive(true);
				TMPro.TextMeshPro label = button.GetComponentInChildren<TMPro.TextMeshPro>();
				if (label != null)
				{
					label.text = language;
				}
				// Each lambda captures its own local, so every button reports its own language.
				string chosen = language;
				EventDelegate.Set(button.onClick, () => OnLanguageSelected(chosen));
				languageButtons.Add(button);
			}
			// The grid is laid out once, after all the buttons are parented to it.
			languageGrid.Reposition();
		}

		public override void Dispose()
		{
			foreach (UIButton button in languageButtons)
			{
				if (button != null)
				{
					UnityEngine.Object.Destroy(button.gameObject);
				}
			}
			languageButtons.Clear();
			LanguageChangedEvent = null;
			base.Dispose();
		}

		public void OnLanguageSelected(string language)
		{
			if (language != I2.Loc.LocalizationManager.CurrentLanguage)
			{
				I2.Loc.LocalizationManager.CurrentLanguage = language;
				if (LanguageChangedEvent != null)
				{
					LanguageChangedEvent();
				}
			}
			Hide(false);
		}
	}
}
