using UnityEngine;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// The debug menu's button shown in the world (KittyGameStateController.ToggleDebugMenu, debug builds only): a click
	/// opens the debug console.
	/// </summary>
	public class DebugMenu : MonoBehaviour
	{
		/// <summary>
		/// Called on the button's click; opens the shared debug console.
		/// </summary>
		public void OnDebugMenuClicked()
		{
			DebugConsole.Instance.ShowConsole();
		}
	}
}
