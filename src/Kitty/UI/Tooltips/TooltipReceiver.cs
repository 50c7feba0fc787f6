using System;
using UnityEngine;

namespace Kitty.UI.Tooltips
{
	/// <summary>
	/// Sits on a UI object with a collider and asks for its tooltip when a touch goes down on it: NGUI sends
	/// OnPress(true) and ShowTooltipEvent is raised with this object. The tooltip itself is shown by the listener
	/// (through TooltipManager), which hides it again when the touch ends.
	/// </summary>
	public class TooltipReceiver : MonoBehaviour
	{
		public Action<GameObject> ShowTooltipEvent;

		public virtual void Init()
		{
			enabled = true;
		}

		public virtual void Dispose()
		{
			ShowTooltipEvent = null;
		}

		private void OnPress(bool pressed)
		{
			if (pressed && enabled && ShowTooltipEvent != null)
			{
				ShowTooltipEvent(gameObject);
			}
		}
	}
}
