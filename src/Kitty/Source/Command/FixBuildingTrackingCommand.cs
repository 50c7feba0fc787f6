/*
 * Backfills action-tracker counters for buildings the player already has. AutoRunStatePatrol first
 * walks the building and tree shop items. For each unlocked, usable building whose constructed
 * path was not yet tracked, it increments the overall and group constructed counters. It then
 * reads an optional comma-separated whitelist of building ids from command data and applies the
 * same pattern to the repaired counters of the listed buildings.
 */
using System;
using System.Collections.Generic;

using gs;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Managers;
using Kitty.Tracking;

using UnityEngine;

namespace Kitty.Command
{
	public class FixBuildingTrackingCommand : BaseCommand
	{
		private const string REPAIRED_BUILDING_WHITELIST_KEY = "repaired-building-whitelist";

		public FixBuildingTrackingCommand() : base() {}

		public override void Start() 
		{
		}
		
		public override void AutoRunStatePatrol()
		{
		
			base.AutoRunStatePatrol();


			//loop through all building and if missing constructed ones, track.
			List<ShopItemDef> buildingsDef = ShopManager.GetShopItemDefsByCategory("building", "tree");
			foreach (ShopItemDef shopItemDef in buildingsDef) 
			{		
				if (BuildingManager.IsBuildingUnlockedAndUseable(shopItemDef.BuildingId)) 
				{
						BuildingDef buildingDef = BuildingManager.GetBuildingDef(shopItemDef.BuildingId);
						// Shop items whose building id has no definition are skipped.
						if (buildingDef == null) 
						{
							continue;
						}

						// The overall and group counters are incremented only when
						// TrackIfNotTracked returns true for the per-building path.
						if (ActionTracker.TrackIfNotTracked(ActionTracker.ConstructPath("buildings", buildingDef.Id, "constructed"), false))
						{
							ActionTracker.Track(ActionTracker.ConstructPath("buildings", "constructed"), 1, true);
							ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "constructed"), 1, true);
						}
				}
			}

			// fix white listed buildings
			string repairedBuildingWhitelist = gs.data.Data.Opt<string>(data, REPAIRED_BUILDING_WHITELIST_KEY, null);
			string[] whitelistedBuildingIds = null;
			
			// Validate string
			if (!string.IsNullOrEmpty(repairedBuildingWhitelist)) 
			{
				whitelistedBuildingIds = repairedBuildingWhitelist.Split (',');
				
				// Get the buildings to track
				List<Kitty.GameStates.World.Buildings.BaseBuilding> buildings = BuildingManager.GetBuildings (whitelistedBuildingIds);
				foreach (Kitty.GameStates.World.Buildings.BaseBuilding building in buildings) 
				{
					// Buildings already Repairing or Repaired are skipped; only buildings in other
					// states reach the repaired tracking.
					if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Repairing
						|| building.Model.BuildingState == BaseBuildingModel.BuildingStates.Repaired) 
					{
						continue;
					}

					if (ActionTracker.TrackIfNotTracked(ActionTracker.ConstructPath("buildings", building.Model.BuildingDef.Id, "repaired"), false))
					{
						ActionTracker.Track(ActionTracker.ConstructPath("buildings", building.Model.BuildingDef.GroupId, "repaired"), 1, true);
						ActionTracker.Track(ActionTracker.ConstructPath("buildings", "repaired"), 1, true);
					}
				}
			}

			Complete();
		}
	}
}
