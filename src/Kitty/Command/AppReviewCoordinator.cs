using System;
using Core;
using Kitty.Managers;
using Kitty.UI.Popup;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.Command
{
	/// <summary>
	/// Asks the player, once per install, to rate the game: a generic popup whose first button opens the store page
	/// (the global "app-store-url") and whose second dismisses it. A player already asked is not asked again; the flow
	/// then ends at once. onComplete is called when the flow ends.
	/// </summary>
	public class AppReviewCoordinator : IDisposable
	{
		public const string PROMPTED_PREF_KEY = "AppReviewPrompted";
		public const string STORE_URL_GLOBAL = "app-store-url";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AppReviewCoordinator>();

		private readonly string questId;
		private Action onComplete;

		public AppReviewCoordinator(string questId, Action onComplete)
		{
			this.questId = questId;
			this.onComplete = onComplete;
		}

		public static bool AlreadyPrompted
		{
			get { return PlayerPrefs.GetInt(PROMPTED_PREF_KEY, 0) != 0; }
		}

		public void BeginReviewFlow()
		{
			if (AlreadyPrompted)
			{
				Finish();
				return;
			}
			PlayerPrefs.SetInt(PROMPTED_PREF_KEY, 1);
			logger.Info("Asking for an app review (quest {0})", questId);

			PopupManager.Queue.Push("generic",
				popup => OpenStorePage(),
				popup => Finish(),
				new PropertyContainer(
					"numButtons", 2,
					"titleText", LocalizationUtils.Get("review-prompt-title"),
					"bodyText", LocalizationUtils.Get("review-prompt-body"),
					"button1Text", LocalizationUtils.Get("review-prompt-rate"),
					"button1Style", GenericPopup.ButtonStyle.Positive,
					"button2Text", LocalizationUtils.Get("review-prompt-later"),
					"button2Style", GenericPopup.ButtonStyle.Neutral,
					"closeOnVeilClick", false,
					"closeButtonCallback", (Action)Finish));
		}

		public void Dispose()
		{
			onComplete = null;
		}

		private void OpenStorePage()
		{
			string url = GlobalsManager.Opt<string>(STORE_URL_GLOBAL, string.Empty);
			if (!string.IsNullOrEmpty(url))
			{
				Application.OpenURL(url);
			}
			Finish();
		}

		private void Finish()
		{
			Action callback = onComplete;
			onComplete = null;
			if (callback != null)
			{
				callback();
			}
		}
	}
}
