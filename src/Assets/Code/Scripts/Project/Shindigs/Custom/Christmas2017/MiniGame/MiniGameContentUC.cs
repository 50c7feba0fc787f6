/*
 * Drives the mini-game tab of the event menu. Init keeps the menu. Show gets the menu's
 * MiniGameContentVH, registers its panels, makes it the active content, subscribes to the play
 * event and sets the ready state. Hide undoes these steps. A play press in the view arrives as a
 * global event carrying a game id and pushes a scroll-game action.
 */
using System;

using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Actions;
using Core;
using Kitty.Characters;
using Kitty.Managers;
using Kitty.Shindigs.Common;
using Kitty.Shindigs.Common.UI;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
	public class MiniGameContentUC : IShindigMenuUC, IEventHandler
	{
		/// <summary>
		/// This string must match the constant MiniGameContentVH dispatches, or play presses never
		/// arrive.
		/// </summary>
		private const string MINI_GAME_PLAY_EVENT = "SHINDIG_MENU_MINI_GAME_PLAY_EVENT";

		private ShindigMenu shindigMenu;
		private MiniGameContentVH miniGameContentVH;
		private string gameEnergyItemId;

		public MiniGameContentUC(string gameEnergyItemId)
		{
			this.gameEnergyItemId = gameEnergyItemId;
		}

		public void Init(ShindigMenu menu)
		{
			this.shindigMenu = menu;
		}

		public void Dispose()
		{
			if (this.miniGameContentVH != null) {
				this.miniGameContentVH.UnregisterPanels();
			}
			this.miniGameContentVH = null;
			this.shindigMenu = null;
		}

		public void Show()
		{
			this.miniGameContentVH = this.shindigMenu.GetContentVH<MiniGameContentVH>();
			if (this.miniGameContentVH != null) {
				this.miniGameContentVH.RegisterPanels();
			}
			// SetActiveContent is called even when no view was found, in which case it receives
			// null.
			this.shindigMenu.SetActiveContent(this.miniGameContentVH);

			GlobalEventDispatcher.Subscribe(MINI_GAME_PLAY_EVENT, this, true);
			UpdateView();
		}

		public void Hide()
		{
			GlobalEventDispatcher.Unsubscribe(MINI_GAME_PLAY_EVENT, this);

			if (this.miniGameContentVH == null)
				return;

			this.miniGameContentVH.UnregisterPanels();

			this.shindigMenu.SetActiveContent(null);
		}

		public void Update()
		{
		}

		public void UpdateView()
		{
			if (this.miniGameContentVH == null)
				return;

			// Play is ready when no energy item is configured or the player holds at least one of
			// it.
			if (string.IsNullOrEmpty(gameEnergyItemId) || InventoryManager.InventoryItemCount(gameEnergyItemId) > 0) {
				this.miniGameContentVH.SetReadyToPlay();
			} else {
				this.miniGameContentVH.SetNotReadyToPlay();
			}
		}

		/// <summary>
		/// This tab never takes over tab clicks.
		/// </summary>
		public bool HandlesTabClick(int tabIndex, ref int targetTab)
		{
			return false;
		}

		public void HandleEvent(string eventType, object eventData)
		{
			if (eventType == MINI_GAME_PLAY_EVENT) {
				// The event data is the game id string that MiniGameContentVH dispatches.
				var gameId = (string)eventData;

				var scollGameAction = new Kitty.ScrollGame.EventScrollGameAction(gameId);

				// The scroll-game action is pushed only while in WorldState.
				if (KittyGameStateController.Instance.CurrentState is WorldState) {
					(KittyGameStateController.Instance.CurrentState as WorldState).ActionStateMachine.PushState(scollGameAction);
				}
			}
		}
	}
}
