/*
 * Moves per-building fish-fed counts from the feeding section of saved state onto each building's
 * BuildingBonusAmount. It then deletes that section, so later runs find nothing to migrate.
 * State-patrol runs reuse Start.
 */
using gs;
using gs.util;
using Kitty.Managers;

using System.Collections.Generic;

namespace Kitty.Command
{
	public class MigrateFeedingAmountsCommand : BaseCommand
	{
		private const string OLD_DATA_ROOT_PATH = "feeding";
		private const string OLD_DATA_BUILDINGS_PATH = "buildings";

		public MigrateFeedingAmountsCommand() : base() { }

		public override void Start() 
		{
			IDictionary<string, object> oldSaveData = gs.data.Data.Opt<IDictionary<string, object>>(
				KittyDataManager.State, OLD_DATA_ROOT_PATH, null);
			if(oldSaveData != null)
			{
				IDictionary<string, object> buildingData = gs.data.Data.Opt<IDictionary<string, object>>(oldSaveData, OLD_DATA_BUILDINGS_PATH, null);
				if(buildingData != null)
				{
					foreach(KeyValuePair<string, object> building in buildingData)
					{
						// Only positive counts are copied, and entries whose key matches no
						// building are skipped.
						int fishFed = gs.data.Data.Opt<int>(building.Value, "fish-fed", 0);
						if(fishFed > 0)
						{
							Kitty.GameStates.World.Buildings.BaseBuilding buildingRef = BuildingManager.GetBuilding(building.Key);
							if(buildingRef != null)
							{
								buildingRef.Model.BuildingBonusAmount = fishFed;
							}
						}
					}
				}

				// Deletion happens whenever the root exists, even if the buildings entry was
				// absent.
				gs.data.Data.Del(KittyDataManager.State, OLD_DATA_ROOT_PATH);
			}

			Complete();
		}

		public override void AutoRunStatePatrol() 
		{
			Start();
		}
	}
}
