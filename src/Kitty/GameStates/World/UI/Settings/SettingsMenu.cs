/*
 * Init copies the audio flags from AudioManager into the toggles and fills the language label.
 * Later toggle changes are written back to AudioManager. The language button opens the selector
 * with RefreshLanguage as its callback, and the other buttons hand off to WorldUI or the support
 * page.
 */
using System;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Settings
{
	/// <summary>
	/// The settings menu: sound and music on/off, the current language (its button opens the language selector), the
	/// additional settings and the support page.
	/// </summary>
	public class SettingsMenu : BaseMenu
	{
		public const string ASSET_ID = "SettingsUI";

		[Header("UI Variables")]
		[SerializeField] private UIToggle soundToggle;
		[SerializeField] private UIToggle musicToggle;
		[SerializeField] private TMPro.TextMeshPro languageLabel;

		private bool handleToggles;

		public override void Init(Action onClosedCallback)
		{
			base.Init(onClosedCallback);

			// Setting a toggle's value here can fire its change handler, and the flag keeps that
			// from writing the same value back to AudioManager.
			handleToggles = false;
			if (soundToggle != null)
			{
				soundToggle.value = AudioManager.SoundOn;
			}
			if (musicToggle != null)
			{
				musicToggle.value = AudioManager.MusicOn;
			}
			handleToggles = true;
			RefreshLanguage();
		}

		public void OnSoundToggleChanged()
		{
			if (handleToggles && soundToggle != null)
			{
				AudioManager.SoundOn = soundToggle.value;
			}
		}

		public void OnMusicToggleChanged()
		{
			if (handleToggles && musicToggle != null)
			{
				AudioManager.MusicOn = musicToggle.value;
			}
		}

		public void OnLanguageButtonClicked()
		{
			// RefreshLanguage is handed to the selector call so the label can be updated to the
			// newly chosen language.
			WorldUI.Instance.ShowLanguageSelectorMenu(RefreshLanguage);
		}

		public void OnAdditionalSettingsButtonClicked()
		{
			WorldUI.Instance.ShowAdditionalSettingsMenu();
		}

		public void OnSupportButtonClicked()
		{
			UrlUtils.OpenSupportPage();
		}

		private void RefreshLanguage()
		{
			if (languageLabel != null)
			{
				languageLabel.text = I2.Loc.LocalizationManager.CurrentLanguage;
			}
		}
	}
}
