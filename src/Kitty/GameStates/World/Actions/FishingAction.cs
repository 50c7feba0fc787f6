/*
 * Runs the fishing scroll game as a world action. Entering hides the HUD, listens for load
 * failures and launches the game with this action as its callback target. Leaving ends the game
 * and shows the HUD again, unless the game asked to switch to the feeding building menu.
 */
using Kitty.Managers;
using Kitty.ScrollGame;
using Kitty.UI;
using UnityEngine;
using Core;

namespace Kitty.GameStates.World.Actions
{
    public class FishingAction : ManageBuildingAction, IScrollGameAction
    {
	    const string GAME_ID = "fishing";

        /// <summary>
        /// Set by OpenFeedingMenu so that OnExit leaves the HUD hidden while control passes to the
        /// feeding building action.
        /// </summary>
        private bool openFeedingMenuOnExit;

        public FishingAction() : base()
        {
            HandlesInput = false;
        }

        
        #region ScrollGameAction

        public override void OnEnter()
        {
            base.OnEnter();

			WorldUI.Instance.HideHud(true, true, true);

			// The failure event is static and shared by all scroll games, so the handler is added
			// before launching and removed in OnExit.
			SGLauncher.GameLoadFailedEvent += OnGameLoadFailed;

			SGLauncher.LaunchGame(GAME_ID, this, null);
		}

        public void OpenFeedingMenu()
        {
            this.openFeedingMenuOnExit = true;

            var properties = new PropertyContainer();
            properties.Add("building", BuildingManager.FeedingBuilding);
            properties.Add("focusCameraOnBuilding", false);

            // Switching action here is what leads to OnExit, so the flag must already be set when
            // it runs.
            HandleChangeAction(new ManageFeedingBuildingAction(), properties);
        }

		void OnGameLoadFailed(object sender, SGLauncher.SGLauncherEventArgs eventArgs)
		{
			// Failures for other game ids are ignored because any launched game can raise this
			// event.
			if (eventArgs.GameId == GAME_ID)
			{
				this.CloseGame();
			}
		}

        public override void Resume()
        {
            base.Resume();
            // The HUD is hidden again on resume, as in OnEnter, while the fishing game stays open.
            WorldUI.Instance.HideHud(true, true, true);
        }

        public override void OnExit()
		{
			SGLauncher.GameLoadFailedEvent -= OnGameLoadFailed;
			SGLauncher.EndGame(GAME_ID);

            if (!this.openFeedingMenuOnExit)
            {
                WorldUI.Instance.ShowHud(true, false);
            }

			base.OnExit();
        }

		public void ChangeAction(string actionId)
		{
			if (actionId == "feeding")
			{
				this.OpenFeedingMenu();
			}
		}

		public void CloseGame()
		{
			this.Complete();
		}

        #endregion
    }
}
