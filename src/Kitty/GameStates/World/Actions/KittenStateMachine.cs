using Core;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// The state machine a kitten runs its behaviour in (spawn, wander, idle, react to a tap).
	/// </summary>
	public class KittenStateMachine : StateMachine<Kitten>
	{
		public KittenStateMachine(Kitten owner) : base(owner)
		{
		}
	}
}
