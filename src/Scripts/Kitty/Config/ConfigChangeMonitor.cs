/*
 * Watches a client's configuration-change event and, unless the event carries an empty delta,
 * stops listening and shows a large localized popup that hides when clicked. Once hidden, the
 * popup is destroyed, data is committed to disk and the game state controller is reset.
 * BeginMonitoring keeps a single static monitor and throws if called again before StopMonitoring.
 */
using UnityEngine;
using System;
using Kitty.GameStates;
using Kitty.Utils;
using gs;
using Kitty.Managers;
using Kitty.UI.Errors;
using Kitty.UI.Popup;

namespace Kitty.Config
{
	public class ConfigChangeMonitor : IDisposable
	{
		private const string PRIMARY_ERROR_TEXT = "config-changed-primary";
		private Client client;
		private readonly Func<ErrorHandlingUI> errorUIProvider;
		/// <summary>
		/// Set only by BeginMonitoring and cleared only by StopMonitoring.
		/// </summary>
		private static ConfigChangeMonitor instance;

		public ConfigChangeMonitor (Client client, Func<ErrorHandlingUI> errorUIProvider)
		{
			this.client = client;
			this.errorUIProvider = errorUIProvider;
			client.OnConfigChange += new EventHandler(OnConfigChanged);
		}

		public static ConfigChangeMonitor BeginMonitoring(Client client, Func<ErrorHandlingUI> errorUIProvider)
		{
			if (instance != null) {
				throw new InvalidOperationException ("ConfigChangeMonitor is already monitoring");
			}

			instance = new ConfigChangeMonitor (client, errorUIProvider);
			return instance;
		}

		public static void StopMonitoring()
		{
			if (instance != null) {
				instance.Dispose ();
				instance = null;
			}
		}

		private void OnConfigChanged(System.Object sender, System.EventArgs e)
		{
			// these events may be raised even when nothing has changed (empty delta)
			if(e != null && e is gs.ConfigurationEventArgs && ((e as gs.ConfigurationEventArgs).Delta != null && ((e as gs.ConfigurationEventArgs).Delta.Count == 0)))
				return;

			// Unsubscribing here means one change shows at most one popup; later events reach no
			// handler.
			client.OnConfigChange -= new EventHandler(OnConfigChanged);

			ErrorHandlingUI reloadDataUI = errorUIProvider ();

			reloadDataUI.Reset();
			reloadDataUI.Style = ErrorHandlingUI.StyleType.Large;
			reloadDataUI.PrimaryText = LocalizationUtils.Get(PRIMARY_ERROR_TEXT);

			// when the popup is closed, reset the game to force a reload
			reloadDataUI.AddHideCompleteListener((BasePopup _) => {
				GameObject.Destroy (reloadDataUI.gameObject);

				KittyDataManager.ForceDiskCommit();
				KittyGameStateController.Instance.Reset(true);
			});
			reloadDataUI.Clicked += reloadDataUI.Hide;

			reloadDataUI.Show();
		}

		public void Dispose ()
		{
			// Clearing client makes repeat Dispose calls do nothing.
			if (client != null)
			{
				client.OnConfigChange -= new EventHandler (OnConfigChanged);
				client = null;
			}
		}
	}
}
