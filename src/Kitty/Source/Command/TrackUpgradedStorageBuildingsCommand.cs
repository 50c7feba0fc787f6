/*
 * During state patrol, records how many tiers the goods storage and building-materials storage
 * buildings have been upgraded, each under its own tracker key. Start completes without doing
 * anything.
 */
using Kitty.Managers;
using Kitty.Tracking;

using UnityEngine;

namespace Kitty.Command
{
	public class TrackUpgradedStorageBuildingsCommand : BaseCommand
	{
		private const string STATE0_JSON_PATH = "GS/State0";

		public TrackUpgradedStorageBuildingsCommand() : base() {}

		public override void Start() 
		{

			Complete();
		}

		public override void AutoRunStatePatrol() 
		{
			// Each building's definition supplies the storage item type used to look up its
			// current tier.
			string itemType = BuildingManager.GoodsStorageBuilding.Model.BuildingDef.StorageItemType;
			TrackStorageBuildingTotalUpdgrades(itemType, "totalgoodsstorageupgrades");

			itemType = BuildingManager.BuildingMaterialsStorageBuilding.Model.BuildingDef.StorageItemType;
			TrackStorageBuildingTotalUpdgrades(itemType, "totalbuildmatstorageupgrades");
			Complete();
		}

		private void TrackStorageBuildingTotalUpdgrades(string storageType, string actionTrackerKey)
		{
			int currentTier = StorageBuildingUpgradeManager.GetCurrentTier(storageType);
			
			// subtract 1 because tier starts at 1. so that 1 is 0 upgrades
			int upgradeCount = currentTier - 1;
			// E.g. tier 4 tracks 3 upgrades, while tier 1 or lower records nothing.
			if (upgradeCount > 0)
			{
				ActionTracker.Track(actionTrackerKey, upgradeCount, false);
			}	
		}
	}
}
