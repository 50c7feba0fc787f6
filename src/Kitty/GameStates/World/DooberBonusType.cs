namespace Kitty.GameStates.World
{
	/// <summary>
	/// How a doober shows a bonus before it flies to its receiver: not at all, as the bonus on an existing
	/// reward (Primary), or as a new bonus reward (Secondary).
	/// </summary>
	public enum DooberBonusType
	{
		None,
		Primary,
		Secondary
	}
}
