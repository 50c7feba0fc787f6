/*
 * Delegates storage-tier state migration to StorageBuildingUpgradeManager.MigrateState, both on
 * Start and during state patrol.
 */
using Kitty.Managers;

namespace Kitty.Command
{
	public class MigrateStorageTiersCommand : BaseCommand
	{
		public MigrateStorageTiersCommand() : base() { }

		public override void Start() 
		{
			StorageBuildingUpgradeManager.MigrateState();
			Complete();
		}

		public override void AutoRunStatePatrol() 
		{
			Start();
		}
	}
}
