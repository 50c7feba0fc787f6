/*
 * Boots the real game resources in a Session and checks grid occupancy and placement for one
 * decoration. The decoration is put into edit mode and moved over chosen anchor cells, each move
 * snapping it to the anchor before asking the grid whether it can be placed. CancelEdit then
 * returns it to where it loaded. The resources are unloaded in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Kitty.GameStates.World;
using Kitty.Managers;
using Player;
using Xunit;

namespace Kitty.Tests.World
{
    // The grid's rules on the world as it loads (src/Resources): the town's cells are taken by its placeables, and a
    // placeable fits only on free cells of an unlocked region inside the grid.
    [Collection("Engine")]
    public class GridTests : IDisposable
    {
        /// <summary>
        /// A per-instance data directory; Dispose removes it only if the boot created it.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), "kitty-grid-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void APlaceableFitsOnlyOnFreeUnlockedCellsInsideTheGrid()
        {
            using (Session session = new Session())
            {
                // BootResult serves as the failure message when booting fails.
                Assert.True(session.Boot(Path.Combine(Repository(), "src", "Resources"), data), session.BootResult);
                try
                {
                    Placeable deco = PlaceableManager.GetPlaceable("p-deco-flowers");
                    Grid grid = deco.ParentGrid;

                    // Cell 17 is taken as the world loads, and cell 4 is free.
                    Assert.True(grid.IsPlaceableInCell(grid.GetCellAtIndex(17)));
                    Assert.False(grid.IsPlaceableInCell(grid.GetCellAtIndex(4)));

                    // Edit mode is set before moving the anchor; CancelEdit below undoes the
                    // moves.
                    deco.Editing = true;
                    Assert.True(CanBePlacedAt(deco, 4));
                    Assert.False(CanBePlacedAt(deco, 17));
                    Assert.False(CanBePlacedAt(deco, 13));
                    deco.CancelEdit();
                    // After the moves to 4, 17 and 13, cancelling puts the decoration back at its
                    // loaded anchor 217, which the grid again reports as taken.
                    Assert.Equal(217, deco.AnchorCellIndex);
                    Assert.True(grid.IsPlaceableInCell(grid.GetCellAtIndex(217)));
                }
                finally
                {
                    // Unloads the loaded world even when an assertion fails, so the next test
                    // starts without it.
                    global::Kitty.GameStates.Loading.LoadingState.Unload();
                }
            }
        }

        private static bool CanBePlacedAt(Placeable placeable, int anchorCellIndex)
        {
            placeable.AnchorCellIndex = anchorCellIndex;
            placeable.ParentGrid.SnapPlaceableToAnchorCellPosition(placeable);
            return placeable.ParentGrid.CanPlaceableBePlaced(placeable);
        }

        private static string Repository()
        {
            // Walks up from the test binaries' directory to the first folder holding Kitty.slnx,
            // and throws if the walk reaches the root without finding one.
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Kitty.slnx")))
                {
                    return dir.FullName;
                }
            }
            throw new InvalidOperationException("No Kitty.slnx above " + AppContext.BaseDirectory);
        }
    }
}
