/*
 * View for the mini-game launch panel. Its play button dispatches a global event carrying the
 * configured game id, and the ready and not-ready calls switch a state controller between two
 * configured state names.
 */
using UnityEngine;

using Core;
using Kitty.UI;
using Kitty.UI.State;


namespace Kitty.Shindigs.Common.UI
{
	public class MiniGameContentVH : ShindigMenuContentVH
	{
		/// <summary>
		/// This must equal the string MiniGameContentUC subscribes to.
		/// </summary>
		private const string MINI_GAME_PLAY_EVENT = "SHINDIG_MENU_MINI_GAME_PLAY_EVENT";

		public const string ASSET_ID = "Event_Christmas17_Panel_MiniGameLaunch";

		[SerializeField]
		private string gameId;

		[Space(5)]

		[SerializeField]
		private UIStateController readyToLaunch;

		[SerializeField]
		private string readyState;

		[SerializeField]
		private string notReadyState;

		public void OnPlayPressed()
		{
			GlobalEventDispatcher.DispatchEvent(MINI_GAME_PLAY_EVENT, gameId);
		}

		public void SetReadyToPlay()
		{
			this.readyToLaunch.ChangeState(readyState);
		}

		public void SetNotReadyToPlay()
		{
			this.readyToLaunch.ChangeState(notReadyState);
		}

	}
}
