using Core;
using UnityEngine;

namespace Kitty.GameStates
{
	/// <summary>
	/// The game's state controller: Core's game states, plus the UI root, the overlay container that popups and
	/// tooltips are shown in, the veil that blocks input while a popup loads, the debug menu, and the reset that
	/// starts the game again from its first state.
	/// </summary>
	public class KittyGameStateController : GameStateController
	{
		[SerializeField]
		private Transform uiRootTransform;

		[SerializeField]
		private Transform overlayContainer;

		[SerializeField]
		private GameObject veil;

		[SerializeField]
		private GameObject debugMenu;

		public static new KittyGameStateController Instance
		{
			get { return instance as KittyGameStateController; }
		}

		public Transform UIRootTransform
		{
			get { return uiRootTransform; }
		}

		public Transform OverlayContainer
		{
			get { return overlayContainer; }
		}

		public void ShowVeil()
		{
			if (veil != null)
			{
				veil.SetActive(true);
			}
		}

		public void HideVeil()
		{
			if (veil != null)
			{
				veil.SetActive(false);
			}
		}

		/// <summary>
		/// Shows or hides the debug menu; it is only ever shown in debug builds.
		/// </summary>
		public void ToggleDebugMenu(bool show)
		{
			if (debugMenu == null && show && Debug.isDebugBuild && uiRootTransform != null)
			{
				// no debug menu in the scene: the one in Resources, on the UI root
				GameObject view = Resources.Load<GameObject>("Debug/DebugMenu");
				if (view != null)
				{
					debugMenu = Instantiate(view, uiRootTransform, false);
					debugMenu.name = view.name;
				}
			}
			if (debugMenu != null)
			{
				debugMenu.SetActive(show && Debug.isDebugBuild);
			}
		}

		/// <summary>
		/// Leaves the current state and starts again from the first state, which loads the game. With reloadData the
		/// gs client is dropped too, so that the config and the state are loaded again.
		/// </summary>
		public void Reset(bool reloadData = false)
		{
			logger.Info("Resetting the game (reload data: {0})", reloadData);

			if (currentState != null)
			{
				currentState.OnExit();
				currentState = null;
			}
			newState = null;
			newTransition = null;
			currentTransition = null;
			isTransitioning = false;
			Clear();
			Loading.LoadingState.Unload();

			if (reloadData)
			{
				gs.GS.Reset();
			}

			Begin();
		}
	}
}
