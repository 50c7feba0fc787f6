using System.Collections.Generic;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Actions;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// The world action a shindig's mini game runs in (the scroll game of the Christmas 2017 event): the HUD is hidden
	/// and the game launched; when the game closes (or fails to load) the action ends, the game is unloaded and the HUD
	/// comes back. What the player caught is already in the inventory; when the action below is the menu that launched
	/// the game, the catches by item ("catch-data") are added to that menu's properties for it to show.
	/// </summary>
	public class EventScrollGameAction : BaseAction, IScrollGameAction
	{
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<EventScrollGameAction>();

		public const string CATCH_DATA_KEY = "catch-data";

		private readonly string gameId;

		public EventScrollGameAction(string gameId)
		{
			this.gameId = gameId;
			handlesInput = false;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			WorldUI.Instance.HideHud(true, true, true);

			SGLauncher.GameLoadFailedEvent += OnGameLoadFailed;
			SGLauncher.LaunchGame(gameId, this, null);
		}

		public override void Resume()
		{
			base.Resume();
			WorldUI.Instance.HideHud(true, true, true);
		}

		public override void OnExit()
		{
			SGLauncher.GameLoadFailedEvent -= OnGameLoadFailed;
			Dictionary<string, int> catchData = SGLauncher.GetCatchData(gameId);
			SGLauncher.EndGame(gameId);

			ShowMenuAction menuAction = StateMachine != null ? StateMachine.CurrentState as ShowMenuAction : null;
			if (catchData != null && catchData.Count > 0 && menuAction != null && menuAction.StateData != null)
			{
				menuAction.StateData.AddOrUpdate(CATCH_DATA_KEY, new Dictionary<string, int>(catchData));
			}

			WorldUI.Instance.ShowHud(true, false);

			base.OnExit();
		}

		public void CloseGame()
		{
			Complete();
		}

		/// <summary>An event's game leads to no other action: the request is logged and the game goes on.</summary>
		public void ChangeAction(string actionId)
		{
			logger.Warn("Scroll game {0} cannot change to action {1}", gameId, actionId);
		}

		private void OnGameLoadFailed(object sender, SGLauncher.SGLauncherEventArgs e)
		{
			if (e.GameId == gameId)
			{
				CloseGame();
			}
		}
	}
}
