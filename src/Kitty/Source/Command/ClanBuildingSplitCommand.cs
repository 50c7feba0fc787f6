/*
 * Makes sure the single clubhouse-group building has a racetrack of the matching variant at an
 * anchor offset from it on the same grid. AutoRunStatePatrol finds the clubhouse and creates or
 * recreates the racetrack through Create. It moves the racetrack with MoveRacetrack when its grid
 * or anchor differs and copies a Repaired state across. Every path ends with Complete.
 */
using gs;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.DataModel.Buildings;
using Kitty.Managers;
using Kitty.Tracking;


using Core;

using System.Collections.Generic;

namespace Kitty.Command
{
	public class ClanBuildingSplitCommand : BaseCommand
	{
		public ClanBuildingSplitCommand() : base() {}

		public override void Start() {}

		public override void AutoRunStatePatrol()
		{
			base.AutoRunStatePatrol();

			BaseBuilding clanBuilding;
			// False covers both zero and several matches, so either case ends the command before
			// anything is changed.
			if(!GetClanBuildingInGroup("clubhouse", out clanBuilding))
			{
				logger.Error("More than one clan building of group {0} in world, aborting ClanBuildingSplitCommand", "clubhouse");
				Complete();
				return;
			}

			BaseBuilding racetrack;
			// clubhouse-dilapidated pairs with racetrack-dilapidated; any other clubhouse
			// definition pairs with racetrack.
			string racetrackBuildingId = (clanBuilding.Model.BuildingDefId == "clubhouse-dilapidated") ? "racetrack-dilapidated" : "racetrack";
			Grid parentGrid = clanBuilding.Placeable.ParentGrid;

			// When no single racetrack exists, a new one is created; a racetrack of the wrong
			// definition is destroyed and recreated so it matches the clubhouse.
			if (!GetClanBuildingInGroup("racetrack", out racetrack))
			{
				racetrack = Create(racetrackBuildingId, parentGrid);
			}
			else if (racetrack.Model.BuildingDefId != racetrackBuildingId)
			{
				PlaceableManager.DestroyPlaceable(racetrack.Placeable.Id);
				racetrack = Create(racetrackBuildingId, parentGrid);
			}

			// calculate racetrack position, move only if different than expected
			int clanBuildingIndex = clanBuilding.Placeable.AnchorCellIndex;
			// E.g. anchor 105 on a 40-wide grid with a clubhouse CellWidth of 3 gives 105 + 40 * 3
			// = 225.
			int targetAnchorCellIndex = clanBuildingIndex + parentGrid.Width * clanBuilding.Placeable.CellWidth;
			if (racetrack.Placeable.ParentGrid != parentGrid || racetrack.Placeable.AnchorCellIndex != targetAnchorCellIndex)
			{
				MoveRacetrack(racetrack, parentGrid, targetAnchorCellIndex);
			}

			// Clubhouse
			BaseBuildingModel.BuildingStates state = clanBuilding.Model.BuildingState;
			// Only Repaired is copied; other clubhouse states leave the racetrack state as it is.
			if (state == BaseBuildingModel.BuildingStates.Repaired)
			{
				racetrack.Model.BuildingState = state;
			}

			Complete();
		}

		private bool GetClanBuildingInGroup(string groupType, out BaseBuilding building)
		{
			List<BaseBuilding> clanBuildings = BuildingManager.GetBuildingsOfGroup(groupType);
			// Succeeds only when the group holds exactly one building; otherwise building is set
			// to null.
			if (clanBuildings.Count != 1)
			{
				building = null;
				return false;
			}

			building = clanBuildings[0];
			return true;
		}

		private void MoveRacetrack(BaseBuilding racetrack, Grid grid, int anchorCellIndex)
		{
			Placeable placeable = racetrack.Placeable;
			placeable.Editing = true;
			placeable.ParentGrid = grid;
			placeable.AnchorCellIndex = anchorCellIndex;
			// The position is resnapped after the anchor changes, then ConfirmEdit commits with
			// region validity ignored.
			placeable.CachedTransform.position = grid.GetSnappedPlaceablePosition(placeable);

			placeable.ConfirmEdit(new PropertyContainer("validityFlags", PlaceableValidityFlags.IgnoreRegion));
		}

		private BaseBuilding Create(string buildingId, Grid grid)
		{
			Placeable placeable;
			Kitty.DataModel.PlaceableDef placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(buildingId);
			Kitty.DataModel.PlaceableModel model;

			PlaceableManager.CreatePlaceable(placeableDef, out placeable, out model, null);
			placeable.Init(model, grid);
			return placeable.Building;
		}
	}
}
