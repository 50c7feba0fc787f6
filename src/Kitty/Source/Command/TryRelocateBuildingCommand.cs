/*
 * Moves an existing placeable to a new grid, anchor cell or orientation given in command data
 * during state patrol. Each value defaults to the placeable's current one, and any change that
 * takes effect sets Editing. Only then are the new values applied, the position resnapped and the
 * edit confirmed with region checks ignored. A failed confirm logs an error and cancels the edit.
 */
using gs;

using Core;

using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Utils;

namespace Kitty.Command
{
	public class TryRelocateBuildingCommand : BaseCommand
	{
		public const string PLACEABLE_ID_KEY = "placeable-id";
		public const string NEW_GRID_ID_KEY = "new-grid-id";
		public const string NEW_ANCHOR_CELL_KEY = "new-anchor-cell";
		public const string NEW_ORIENTATION_KEY = "new-orientation";

		protected static gs.log.Logger logger = LoggerFactory.GetLogger<TryRelocateBuildingCommand>();

		public TryRelocateBuildingCommand() : base() {}

		public override void Start() {}

		public override void AutoRunStatePatrol()
		{
			base.AutoRunStatePatrol();

			string placeableId = gs.data.Data.Opt<string>(data, PLACEABLE_ID_KEY, null);
			if (string.IsNullOrEmpty(placeableId))
			{
				logger.Error("Missing placeable id in data! Aborting...");
				Complete();
				return;
			}

			Placeable placeable = PlaceableManager.GetPlaceable(placeableId);
			if (placeable == null)
			{
				logger.Error("Could not locate placeable with id '{0}'! Aborting...", placeableId);
				Complete();
				return;
			}

			// Defaulting to the current anchor means an absent key causes no change.
			int anchorCellIndex = gs.data.Data.Opt<int>(data, NEW_ANCHOR_CELL_KEY, placeable.AnchorCellIndex);
			if (anchorCellIndex != placeable.AnchorCellIndex)
			{
				placeable.Editing = true;
			}

			string gridId = gs.data.Data.Opt<string>(data, NEW_GRID_ID_KEY, placeable.ParentGrid.Id);
			Grid grid = placeable.ParentGrid;
			if (gridId != placeable.ParentGrid.Id)
			{
				// An unknown grid id leaves the placeable on its current grid without starting an
				// edit.
				Grid destinationGrid = WorldManager.CurrentWorld.GetGridById(gridId);

				if (destinationGrid != null)
				{
					grid = destinationGrid;
					placeable.Editing = true;
				}
			}

			Kitty.Utils.PlaceableUtils.Orientation orientation = placeable.Orientation;
			string origValue = gs.data.Data.Opt<string>(data, NEW_ORIENTATION_KEY, placeable.Orientation.ToString());
			if (origValue != placeable.Orientation.ToString())
			{
				// The current orientation is passed as the fallback, so a string that does not
				// convert ends up equal to it and counts as no change.
				Kitty.Utils.PlaceableUtils.Orientation convertedValue = EnumUtils.StringToEnum<Kitty.Utils.PlaceableUtils.Orientation>(origValue, placeable.Orientation);
				if (orientation != convertedValue)
				{
					orientation = convertedValue;
					placeable.Editing = true;
				}
			}

			if (placeable.Editing)
			{
				placeable.ParentGrid = grid;
				placeable.Orientation = orientation;
				placeable.AnchorCellIndex = anchorCellIndex;
				// Snapping happens after grid, orientation and anchor are set, so the position
				// reflects the final values.
				placeable.CachedTransform.position = placeable.ParentGrid.GetSnappedPlaceablePosition(placeable);
				placeable.UpdateOrientation();

				if (!placeable.ConfirmEdit(new PropertyContainer("validityFlags", PlaceableValidityFlags.IgnoreRegion)))
				{
					logger.Error("Could not complete the relocation of placeable with id '{0}'", placeableId);
					placeable.CancelEdit();
				}
			}

			Complete();
		}
	}
}
