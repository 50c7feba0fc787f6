using System;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Lets others hear that an object was clicked: a UI object's NGUI click, or a world object's tap passed on by the
	/// world's input handling (OnClicked). ClickedEvent gets the clicked object.
	/// </summary>
	public class EventTriggerProxy : MonoBehaviour
	{
		public event Action<GameObject> ClickedEvent;

		public void OnClicked()
		{
			if (ClickedEvent != null)
			{
				ClickedEvent(gameObject);
			}
		}

		private void OnClick()
		{
			OnClicked();
		}
	}
}
