using System.Collections.Generic;
using Kitty.Managers;

namespace Kitty.UI.Popup
{
	/// <summary>
	/// A popup transition's definition in the popup definitions asset ("transitions.ID"): the transition class
	/// registered with PopupManager ("type", e.g. "TweenAlpha"), its duration in seconds and the values it goes
	/// from and to.
	/// </summary>
	public class PopupTransitionDef
	{
		private readonly string id;
		private readonly Dictionary<string, object> data;

		public PopupTransitionDef(string path)
		{
			int lastDot = path.LastIndexOf('.');
			id = lastDot >= 0 ? path.Substring(lastDot + 1) : path;
			data = gs.data.Data.Opt<Dictionary<string, object>>(PopupManager.PopupData, path, null) ?? new Dictionary<string, object>();
		}

		public string Id
		{
			get { return id; }
		}

		public string TransitionType
		{
			get { return gs.data.Data.Opt<string>(data, "type", null); }
		}

		public float Duration
		{
			get { return gs.data.Data.Opt<float>(data, "duration", 0.25f); }
		}

		public float From
		{
			get { return gs.data.Data.Opt<float>(data, "from", 0f); }
		}

		public float To
		{
			get { return gs.data.Data.Opt<float>(data, "to", 1f); }
		}

		public Dictionary<string, object> Data
		{
			get { return data; }
		}
	}
}
