using UnityEngine;

namespace Kitty.Managers
{
	/// <summary>Marks a panel inside a menu that the menu does not register with the PanelManager (it keeps its own depth).</summary>
	public class ExcludeFromPanelManager : MonoBehaviour
	{
	}
}
