using System;

namespace Kitty.GameStates.World
{
	/// <summary>The call to action offered with a refused action: its text, its button's text and what the button does.</summary>
	public struct InvalidActionCtaParams
	{
		public string Text { get; set; }

		public string ButtonText { get; set; }

		public Action Callback { get; set; }

		/// <summary>Seconds the call to action stays up (0: the default).</summary>
		public float HoldTime { get; set; }
	}
}
