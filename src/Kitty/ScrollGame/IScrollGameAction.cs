namespace Kitty.ScrollGame
{
	/// <summary>The world action a scroll game runs in: the game asks it to close, or to change to another action.</summary>
	public interface IScrollGameAction
	{
		void CloseGame();

		void ChangeAction(string actionId);
	}
}
