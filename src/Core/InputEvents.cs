namespace Core
{
	/// <summary>
	/// The input events that the InputManager dispatches.
	/// </summary>
	public enum InputEvents
	{
		TouchBegin,
		TouchEnd,
		Clicked,
		RightClicked,
		Hold,
		DragBegin,
		DragUpdate,
		DragEnd,
		MouseScroll,
		KeyDown,

		// Older name of Clicked.
		TOUCH = Clicked,
	}
}
