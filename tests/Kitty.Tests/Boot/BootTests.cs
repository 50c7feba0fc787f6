using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using gs;
using gs.data;
using Player;
using Xunit;

namespace Kitty.Tests.Boot
{
    // The game started as the player program starts it (Player.Session), from the project's own Resources
    // (src/Resources: config0, state0, the manifest, the views), up to the world.
    [Collection("Engine")]
    public class BootTests : IDisposable
    {
        private readonly string resources;
        private readonly string data;

        public BootTests()
        {
            resources = Path.Combine(FindRepository(), "src", "Resources");
            data = Path.Combine(Path.GetTempPath(), "kitty-boot-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void AFirstStart_ReachesTheWorld_WithTheStartingInventory_TheTownAndTheHud()
        {
            using (Session session = new Session())
            {
                bool reached = session.Boot(resources, data);

                Assert.True(reached, session.BootResult + "\n" + Problems(session));
                Assert.Equal("World loaded", session.BootResult);
                Assert.Equal("Kitty.GameStates.World.WorldState", session.CurrentStateName());
                Assert.Empty(Exceptions(session));

                // The starting inventory and purse, from state0.
                IDictionary<string, object> state = GS.Api.State;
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

                EndTheGame(session);
                Assert.Empty(Exceptions(session));
            }
        }

        [Fact]
        public void ASecondStart_GoesOnFromTheSavedState()
        {
            // Each start is the player program in its own process, as a person runs it, on the same data folder.
            // The game saves at its state manager's sync point (one minute of play).
            string first = RunPlayer("wait 61", "state account.installts", "quit");
            Assert.Contains("World loaded", first);
            Assert.DoesNotContain("[Exception]", first);
            string installTimestamp = ValueAfter(first, "> state account.installts");
            Assert.Matches("^[0-9]+$", installTimestamp);

            string second = RunPlayer("state account.installts", "state inventory.goods-wheat.count",
                "state tracking.introcinematicshown.count", "tree UI Root", "quit");
            Assert.Contains("World loaded", second);
            Assert.DoesNotContain("[Exception]", second);
            Assert.Equal(installTimestamp, ValueAfter(second, "> state account.installts"));
            Assert.Equal("6", ValueAfter(second, "> state inventory.goods-wheat.count"));
            Assert.Contains("ShopButton", second);
            // The intro cinematic was shown on the first start only.
            Assert.Equal("1", ValueAfter(second, "> state tracking.introcinematicshown.count"));
        }

        // Runs the player program (stubs/Player, built next to the tests) with these commands; returns its output.
        private string RunPlayer(params string[] commands)
        {
            string commandFile = Path.Combine(Path.GetTempPath(), "kitty-boot-commands-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(commandFile, commands);
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("dotnet")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
                start.ArgumentList.Add("--resources");
                start.ArgumentList.Add(resources);
                start.ArgumentList.Add("--data");
                start.ArgumentList.Add(data);
                start.ArgumentList.Add(commandFile);
                using (Process process = Process.Start(start))
                {
                    Task<string> error = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(300000), "the player did not end");
                    return output + error.Result;
                }
            }
            finally
            {
                File.Delete(commandFile);
            }
        }

        // The first line of output after the line that echoes the command.
        private static string ValueAfter(string output, string commandEcho)
        {
            string[] lines = output.Replace("\r", "").Split('\n');
            int index = Array.IndexOf(lines, commandEcho);
            Assert.True(index >= 0 && index + 1 < lines.Length, "no output for " + commandEcho);
            return lines[index + 1].Trim();
        }

        // As when the app quits: the game leaves its world (the state's own exit) and stops its services, so that
        // nothing of this run stays subscribed in the game's static singletons (PlayerModel, the managers) for the
        // tests that follow in this process.
        [Fact]
        public void AReset_AsAConfigChangeAsksIt_LoadsTheGameAgainUpToTheWorld()
        {
            using (Session session = new Session())
            {
                Assert.True(session.Boot(resources, data), session.BootResult + "\n" + Problems(session));
                session.Run("wait 2");

                global::Kitty.GameStates.KittyGameStateController.Instance.Reset(true);
                session.Run("wait 10");

                Assert.True(session.IsInWorld(), session.CurrentStateName() + "\n" + Problems(session));
                Assert.Empty(Exceptions(session));
                Assert.Equal(6L, Data.Opt<long>(GS.Api.State, "inventory.goods-wheat.count", -1L));
                EndTheGame(session);
            }
        }

        private static void EndTheGame(Session session)
        {
            global::Core.GameStateController controller = session.Controller as global::Core.GameStateController;
            if (controller != null && controller.CurrentState != null)
            {
                controller.CurrentState.OnExit();
            }
            global::Kitty.GameStates.Loading.LoadingState.Unload();
        }

        private static List<string> Exceptions(Session session)
        {
            return session.Errors.Where(line => line.StartsWith("[Exception]", StringComparison.Ordinal)).ToList();
        }

        private static string Problems(Session session)
        {
            return string.Join("\n", session.Errors.Take(40));
        }

        private static string FindRepository()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Kitty.slnx")))
                    {
                        return dir.FullName;
                    }
                }
            }
            throw new InvalidOperationException("No Kitty.slnx above " + AppContext.BaseDirectory);
        }
    }
}
