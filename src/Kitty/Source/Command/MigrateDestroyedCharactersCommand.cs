/*
 * Reads the world model from command data and passes its state to
 * CharacterManager.MigrateDestroyedCharacters; a state-patrol run just calls Start.
 */
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.GameStates.World;

namespace Kitty.Command
{
	public class MigrateDestroyedCharactersCommand : BaseCommand
	{
		public MigrateDestroyedCharactersCommand() : base() {}
		
		public override void Start() 
		{
			var worldState = gs.data.Data.Get<WorldModel>(Data, "world-model").State;
			CharacterManager.MigrateDestroyedCharacters(worldState);
			Complete();
		}

		public override void AutoRunStatePatrol() 
		{
			Start();
		}
	}
}
