using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.Managers;

namespace Kitty.Command
{
	public class MigrateInvalidRegionsCommand : BaseCommand
	{
		public MigrateInvalidRegionsCommand() : base() { }

		public override void Start() 
		{
			// Give the RegionManager the appropriate worldState
			// in order to query it for initialized regions 
			var worldState = gs.data.Data.Get<WorldModel>(Data, "world-model").State;
			RegionManager.MigrateInvalidUnlockedRegions(worldState);

			Complete();
		}

		public override void AutoRunStatePatrol() 
		{
			// Runs the same migration as Start, which needs "world-model" in Data.
			Start();
		}
	}
}
