using System;
using UnityEngine;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// The part of a debug console item that shows and edits its value (a button running a console method, a toggle or
	/// a text field bound to a console property, a currency balance). Init gets the item's config; an editor that
	/// changed something in the player's state reports the state path with DispatchStateChangedEvent, so that the
	/// console can have the game reload it when it closes. Reset drops an edit in progress (when the tab changes).
	/// </summary>
	public class BaseValueEditor : MonoBehaviour
	{
		protected JSONObject configJson;
		private Action<string> stateChangedCallback;

		public JSONObject ConfigJson
		{
			get { return configJson; }
		}

		public virtual void Init(JSONObject configJson, Action<string> stateChangedCallback)
		{
			this.configJson = configJson;
			this.stateChangedCallback = stateChangedCallback;
		}

		public virtual void Reset()
		{
		}

		protected void DispatchStateChangedEvent(string statePath)
		{
			if (stateChangedCallback != null)
			{
				stateChangedCallback(statePath);
			}
		}
	}
}
