using Core;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// Base of a kitten's behaviour states; Owner is the kitten.
	/// </summary>
	public class KittenBaseAction : State<Kitten>
	{
	}
}
