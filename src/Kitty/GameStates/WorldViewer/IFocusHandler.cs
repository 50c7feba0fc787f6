using System;

namespace Kitty.GameStates.WorldViewer
{
	/// <summary>
	/// Something that takes the world's focus for a while (a character's focus mode): the focus action calls
	/// OnBeginFocus when it starts, and completes when the handler raises FocusEnded, then calls OnEndFocus.
	/// </summary>
	public interface IFocusHandler
	{
		event EventHandler FocusEnded;

		void OnBeginFocus();

		void OnEndFocus();
	}
}
