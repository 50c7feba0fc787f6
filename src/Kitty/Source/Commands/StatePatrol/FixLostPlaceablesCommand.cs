using System.Collections.Generic;
using System.Linq;

using Kitty.Command;

namespace Kitty.Commands.StatePatrol
{
	/// <summary>
	/// Reassigns placeable ids that fell out of their def's building id set, walking nested grids
	/// too.
	/// </summary>
	public class FixLostPlaceableKeysCommand : BaseCommand
	{
		public FixLostPlaceableKeysCommand() : base() { }
		
		public override void Start() { }

		public override void AutoRunStatePatrol()
		{
			base.AutoRunStatePatrol();

			DataModel.WorldModel worldModel = gs.data.Data.Opt<DataModel.WorldModel>(data, "world-model", null);
			if(worldModel == null)
			{
				logger.Error("Tried to run FixLostPlaceableKeysCommand without a world model; skipping");
				Complete();
				return;
			}

			foreach(DataModel.GridModel grid in worldModel.SectorModels.Values.SelectMany(sector => sector.GetGridModels()))
			{
				FixGrid(grid);
			}

			Complete();
		}

		private void FixGrid(DataModel.GridModel grid)
		{
			List<DataModel.PlaceableModel> placeables = grid.GetPlaceableModels(false);
			// Ids are collected per grid before the loop; nested grids get their own list.
			List<string> allIds = placeables.Select(placeable => placeable.Id).ToList();
			List<DataModel.Buildings.BuildingDef> buildings = Managers.BuildingManager.GetBuildingDefs();

			foreach(DataModel.PlaceableModel placeable in placeables)
			{
				string buildingId = placeable.BuildingId;
				// Only placeables whose building is named as some def's replacement are checked.
				if(!string.IsNullOrEmpty(buildingId) 
					&& buildings.Any(buildingDef => buildingDef.ReplacementBuildingId == buildingId))
				{
					// Buildings are never supposed to be upgraded in place, but... I guess something happened and we now have a mismatch on our keys
					DataModel.PlaceableDef placeableDef = Managers.PlaceableManager.GetPlaceableDef(placeable.PlaceableId);

					if(placeableDef != null)
					{
						List<string> buildingIdSet = placeableDef.BuildingIds;
						// Requires a nonempty set, the current id missing from it, and at least
						// one id from the set unused in this grid.
						if(buildingIdSet != null 
							&& buildingIdSet.Any() 
							&& !buildingIdSet.Contains(placeable.Id) 
							&& buildingIdSet.Any(id => !allIds.Contains(id)))
						{
							logger.Info("Detected a mismatch between a placeable's ID and it's building ID set. Building IDs: {0}, ID: {1}", gs.data.JSON.Stringify(buildingIdSet), placeable.Id);

							// We need to unregister this placeable before updating it's ID
							grid.UnregisterPlaceable(placeable.Id, false);

							// We'll assume that the first unused building id we can find is the current one
							// It doesn't really matter in the end
							string unusedId = buildingIdSet.First(id => !allIds.Contains(id));
							// Added at once so a later placeable in the same grid cannot take the
							// same id.
							allIds.Add(unusedId);
							placeable.Id = unusedId;

							// And now that we've fixed the id, register it again
							grid.RegisterPlaceable(placeable);
						}
					}
				}

				// Recursive submodels, please pray that this doesn't lead to a stack overflow
				if(placeable.GridModel != null)
				{
					FixGrid(placeable.GridModel);
				}
			}
		}
	}
}
