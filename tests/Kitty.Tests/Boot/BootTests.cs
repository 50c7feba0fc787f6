using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using Kitty.Tests.Jobs;
using Player;
using Xunit;

namespace Kitty.Tests.Boot
{
    // The game started as the player program starts it (Player.Session), from the project's own Resources
    // (src/Resources: config0, state0, the manifest, the views), up to the world.
    [Collection("Engine")]
    public class BootTests : PlayerJobs
    {
        [Fact]
        public void AFirstStart_ReachesTheWorld_WithTheStartingInventory_TheTownAndTheHud()
        {
            using (Session session = new Session())
            {
                // Boot returns whether the world was reached; on failure the message shows
                // BootResult and the first 40 error lines.
                bool reached = session.Boot(resources, data);

                Assert.True(reached, session.BootResult + "\n" + Problems(session));
                Assert.Equal("World loaded", session.BootResult);
                Assert.Equal("Kitty.GameStates.World.WorldState", session.CurrentStateName());
                // Only lines that start with "[Exception]" fail the test; other error lines are
                // shown only in failure messages.
                Assert.Empty(Exceptions(session));

                // The starting inventory and purse, from state0.
                IDictionary<string, object> state = GS.Api.State;
                // A default of -1 tells a missing path apart from a real count of 0.
                Assert.Equal(6L, Data.Opt<long>(state, "inventory.goods-wheat.count", -1L));
                Assert.Equal(500L, Data.Opt<long>(state, "currencies.soft.balance", -1L));
                Assert.Equal(1L, Data.Opt<long>(state, "account.level", -1L));
                string inventory = session.Run("state inventory");
                Assert.Contains("goods-wheat", inventory);
                Assert.Contains("bm-plank", inventory);

                // The world's state: the town's placeables on the main grid, the start region open.
                IDictionary<string, object> placeables = Data.Opt<IDictionary<string, object>>(
                    state, "world.sectors.main.grids.main.placeables", null);
                Assert.NotNull(placeables);
                Assert.Contains("p-townhall", placeables.Keys);
                Assert.Contains("p-farm", placeables.Keys);
                // A missing flag reads as false, so the start region must be stored as unlocked.
                Assert.True(Data.Opt<bool>(state, "world.unlockedregions.start", false));

                // The world view: the buildings stand on the grid, the HUD is up.
                string world = session.Run("tree WorldContainer");
                Assert.Contains("townhall(Clone) [Placeable", world);
                Assert.Contains("TownHallBuilding", world);
                string hud = session.Run("tree UI Root");
                Assert.Contains("WorldUI", hud);
                Assert.Contains("ShopButton", hud);

                // The world keeps running.
                session.Run("wait 5");
                Assert.Empty(Exceptions(session));
                Assert.True(session.IsInWorld());

                // The HUD's exit button leaves the world for the landing screen, whose Play enters it again.
                session.Run("click ExitWorldButton");
                session.Run("wait 5");
                Assert.Equal("Kitty.GameStates.Landing.LandingState", session.CurrentStateName());
                session.Run("click PlayButton");
                session.Run("wait 10");
                // On failure the message names the state the game is in instead.
                Assert.True(session.IsInWorld(), session.CurrentStateName());
                Assert.Empty(Exceptions(session));

                // This leaves nothing of this run subscribed for the tests that follow in this
                // process. The check after it makes sure the exit itself throws nothing.
                EndTheGame(session);
                Assert.Empty(Exceptions(session));
            }
        }

        [Fact]
        public void ASecondStart_GoesOnFromTheSavedState()
        {
            // Each start is the player program in its own process, as a person runs it, on the same data folder.
            // The game saves at its state manager's sync point (one minute of play).
            PlayerOutput first = Play("wait 61", "state account.installts");
            string installTimestamp = first.After("state account.installts");
            // Digits only, so the value is a timestamp and not empty or a placeholder.
            Assert.Matches("^[0-9]+$", installTimestamp);

            PlayerOutput second = Play("state account.installts", "state inventory.goods-wheat.count",
                "state tracking.introcinematicshown.count", "tree UI Root");
            // The same install timestamp shows that the second start loaded the saved state and
            // did not install afresh.
            Assert.Equal(installTimestamp, second.After("state account.installts"));
            Assert.Equal("6", second.After("state inventory.goods-wheat.count"));
            Assert.Contains("ShopButton", second.After("tree UI Root"));
            // The intro cinematic was shown on the first start only.
            Assert.Equal("1", second.After("state tracking.introcinematicshown.count"));
        }

        [Fact]
        public void AReset_AsAConfigChangeAsksIt_LoadsTheGameAgainUpToTheWorld()
        {
            using (Session session = new Session())
            {
                Assert.True(session.Boot(resources, data), session.BootResult + "\n" + Problems(session));
                session.Run("wait 2");

                // Called directly, as a config change would call it, while the world is already
                // running.
                global::Kitty.GameStates.KittyGameStateController.Instance.Reset(true);
                session.Run("wait 10");

                Assert.True(session.IsInWorld(), session.CurrentStateName() + "\n" + Problems(session));
                Assert.Empty(Exceptions(session));
                // The inventory is the same after the reload.
                Assert.Equal(6L, Data.Opt<long>(GS.Api.State, "inventory.goods-wheat.count", -1L));
                EndTheGame(session);
            }
        }

        // As when the app quits: the game leaves its world (the state's own exit) and stops its services, so that
        // nothing of this run stays subscribed in the game's static singletons (PlayerModel, the managers) for the
        // tests that follow in this process.
        private static void EndTheGame(Session session)
        {
            global::Core.GameStateController controller = session.Controller as global::Core.GameStateController;
            // Without a Core.GameStateController or a current state, only the services are
            // stopped.
            if (controller != null && controller.CurrentState != null)
            {
                controller.CurrentState.OnExit();
            }
            global::Kitty.GameStates.Loading.LoadingState.Unload();
        }

        private static List<string> Exceptions(Session session)
        {
            // An ordinal comparison, so the current culture cannot change how the prefix matches.
            return session.Errors.Where(line => line.StartsWith("[Exception]", StringComparison.Ordinal)).ToList();
        }

        private static string Problems(Session session)
        {
            // At most 40 lines, to keep failure messages readable.
            return string.Join("\n", session.Errors.Take(40));
        }
    }
}
