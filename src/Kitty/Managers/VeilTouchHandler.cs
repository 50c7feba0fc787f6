using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.Managers
{
	/// <summary>
	/// Sits on the veil's sprite (the dimming layer behind menus and popups) and hands a tap on the veil to whoever
	/// showed the latest veil-closable menu or popup: they push their handler when shown and remove it when hidden.
	/// Only the most recently pushed handler is called.
	/// </summary>
	public class VeilTouchHandler : MonoBehaviour
	{
		private readonly List<Action> handlers = new List<Action>();

		public int Count
		{
			get { return handlers.Count; }
		}

		public void PushVeilTouch(Action onVeilTouched)
		{
			if (onVeilTouched != null)
			{
				handlers.Add(onVeilTouched);
			}
		}

		public void RemoveVeilTouch(Action onVeilTouched)
		{
			int index = handlers.LastIndexOf(onVeilTouched);
			if (index >= 0)
			{
				handlers.RemoveAt(index);
			}
		}

		private void OnClick()
		{
			if (handlers.Count > 0)
			{
				handlers[handlers.Count - 1]();
			}
		}
	}
}
