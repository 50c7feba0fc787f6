/*
 * Exposes the state's container as T, or null when it is not a T.
 */
namespace Core
{
	public class GameState<T> : BaseGameState where T : BaseGameStateContainer
	{
		public T Container
		{
			get { return container as T; }
		}
	}
}
