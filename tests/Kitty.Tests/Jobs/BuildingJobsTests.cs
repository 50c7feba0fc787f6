using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Building jobs (issue 9) played as a person plays them: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources on a new data folder and runs taps, clicks, drags and waits, one line
    // at a time on its standard input; the results are read from its "state" and "tree" output. The game's world timers
    // run on the system clock, so a construction or a spawn takes its seconds of wall-clock time: "sleep N" (a pause of
    // the test, not a command) lets them pass while the player waits for its next line.
    [Collection("Engine")]
    public class BuildingJobsTests : IDisposable
    {
        private const string Placeables = "world.sectors.main.grids.main.placeables.";

        private readonly string resources;
        private readonly string data;

        public BuildingJobsTests()
        {
            resources = Path.Combine(FindRepository(), "src", "Resources");
            data = Path.Combine(Path.GetTempPath(), "kitty-building-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
        }

        // J1: the shop's well first stands where the camera looks, on a taken spot: a tap there is refused (nothing paid,
        // the shop opens again); dragged to a free spot it is placed and paid for, and starts its construction.
        [Fact]
        public void J1_BuildFromTheShop_PaysOnAFreeSpot_RefusesATakenOne()
        {
            Output output = Play(
                "click ShopButton", "click shop-well", "tap well(Clone)", "wait 1",
                "state currencies.soft.balance", "state " + Placeables + "well", "tree PlaceableShop(Clone)",
                "click shop-well", "wait 1", "drag well(Clone) build-spot", "wait 1",
                "state currencies.soft.balance", "state " + Placeables + "well", "tree Placeables");

            Assert.Equal(500L, output.State<long>("currencies.soft.balance", true));
            Assert.Equal("null", output.After("state " + Placeables + "well"));
            Assert.Contains("shop-well [PlaceableShopItem", output.After("tree PlaceableShop(Clone)"));
            Assert.Equal(480L, output.State<long>("currencies.soft.balance"));
            Dictionary<string, object> well = output.State<Dictionary<string, object>>(Placeables + "well");
            Assert.Equal(52L, Data.Opt<long>(well, "anchorcellindex", -1L));
            Assert.Equal("Constructing", Data.Opt<string>(well, "buildingstate", null));
            Assert.Contains("well(Clone) [Placeable, BoxCollider, StaticBuilding]", output.After("tree Placeables"));
        }

        // J2: a new well constructs over its five seconds; meanwhile the instant-complete widget shows; once built, a tap
        // reveals it (it idles, and its construction experience is granted).
        [Fact]
        public void J2_ANewBuildingConstructsOverTime_ThenATapRevealsIt()
        {
            Output output = Play(
                "click ShopButton", "click shop-well", "wait 1", "drag well(Clone) build-spot", "wait 1",
                "tree InstantCompleteTimerWidget(Clone)", "state " + Placeables + "well.buildingstate",
                "sleep 6", "wait 1", "state " + Placeables + "well.buildingstate",
                "tap Placeables/well(Clone)", "wait 3", "state " + Placeables + "well.buildingstate", "state account.xp");

            Assert.Contains("itemLabel [TextMeshPro] \"Building constructing\"", output.After("tree InstantCompleteTimerWidget(Clone)"));
            Assert.Equal("Constructing", output.State<string>(Placeables + "well.buildingstate", true));
            Assert.Equal(new[] { "Constructing", "Constructed", "Idling" }, output.States<string>(Placeables + "well.buildingstate"));
            Assert.Equal(5L, output.State<long>("account.xp"));
        }

        // J3: a tap on the rock shows its debris menu; using the axe clears the rock, and its loot (coins and experience)
        // flies to the inventory.
        [Fact]
        public void J3_ClearDebris_ItsLootReachesTheInventory()
        {
            Output output = Play(
                "drag Placeables/pond(Clone) Placeables/feedingstation(Clone)", "wait 1", "tap debris-rock(Clone)", "wait 1",
                "tree debrisbuildingmenu(Clone)", "click ClearerItem", "wait 10",
                "state inventory.axe", "state " + Placeables + "p-debris-rock", "state currencies.soft.balance", "state account.xp",
                "tree Placeables");

            Assert.Contains("CountLabel [TextMeshPro] \"1\"", output.After("tree debrisbuildingmenu(Clone)"));
            Assert.Equal("null", output.After("state inventory.axe"));
            Assert.Equal("null", output.After("state " + Placeables + "p-debris-rock"));
            Assert.InRange(output.State<long>("currencies.soft.balance"), 505L, 510L);
            Assert.Equal(2L, output.State<long>("account.xp"));
            Assert.DoesNotContain("debris-rock(Clone)", output.After("tree Placeables"));
        }

        // J4: the bush spawner puts a bush (with its loot) near its marker after its spawn delay, and takes it away when its
        // time to live is up.
        [Fact]
        public void J4_ASpawnerSpawnsAtItsMarker_AndTheSpawnExpires()
        {
            Output output = Play(
                "sleep 4", "wait 1", "state " + Placeables + "debris-bush", "state placeablespawners.bushes.spawnitems", "tree Placeables",
                "sleep 6", "wait 1", "state " + Placeables + "debris-bush", "state placeablespawners.bushes.spawnitems");

            Dictionary<string, object> bush = output.State<Dictionary<string, object>>(Placeables + "debris-bush", true);
            Assert.Equal("lt-debris-rock", Data.Opt<string>(bush, "instancedata.debrisclearloot", null));
            Dictionary<string, object> items = output.State<Dictionary<string, object>>("placeablespawners.bushes.spawnitems", true);
            Assert.Single(items.Values, item => Data.Opt<string>(item, "markerid", null) == "spawn-1" && Data.Opt<string>(item, "placeableid", null) == "debris-bush");
            Assert.Contains("debris-bush(Clone) [Placeable, BoxCollider, DebrisBuilding]", output.After("tree Placeables"));

            Assert.Equal("null", output.After("state " + Placeables + "debris-bush", true));
            items = output.State<Dictionary<string, object>>("placeablespawners.bushes.spawnitems");
            Assert.DoesNotContain(items.Values, item => Data.Opt<string>(item, "placeableid", null) != null);
        }

        // J33: rushing the well's construction spends its computed premium cost (after the spend confirmation) and
        // completes it; rushing the tower (a day to build) costs more than the player has: the missing-currency popup
        // shows and nothing is spent.
        [Fact]
        public void J33_RushWithPremium_SpendsTheCost_OrShowsTheMissingCurrencyPopup()
        {
            Output output = Play(
                "click ShopButton", "click shop-well", "wait 1", "drag well(Clone) build-spot", "wait 1",
                "click InstantCompleteButton", "wait 1", "click HCSpendConfirmationTooltip(Clone)/confirmButton", "wait 1",
                "state currencies.premium.balance", "state " + Placeables + "well.buildingstate",
                "click ShopButton", "click shop-tower", "wait 1", "drag tower(Clone) build-spot-2", "wait 1",
                "click InstantCompleteButton", "wait 1",
                "tree GenericPopup(Clone)", "state currencies.premium.balance", "state " + Placeables + "tower.buildingstate");

            // Under a minute left: the rush curve's first entry, one premium.
            Assert.Equal(24L, output.State<long>("currencies.premium.balance", true));
            Assert.Equal("Constructed", output.State<string>(Placeables + "well.buildingstate"));
            Assert.Contains("Title [TextMeshPro] \"Not enough premium currency title\"", output.After("tree GenericPopup(Clone)"));
            Assert.Equal(24L, output.State<long>("currencies.premium.balance"));
            Assert.Equal("Constructing", output.State<string>(Placeables + "tower.buildingstate"));
        }

        // Starts the player program on a new data folder, waits two seconds in the world, then gives it the commands one
        // line at a time ("sleep N": the test waits N seconds once the player has done the lines before), and quits.
        private Output Play(params string[] commands)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            start.ArgumentList.Add("--resources");
            start.ArgumentList.Add(resources);
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(data);

            List<string> lines = new List<string>();
            using (Process process = Process.Start(start))
            {
                process.OutputDataReceived += (sender, e) => { if (e.Data != null) { lock (lines) { lines.Add(e.Data); } } };
                process.ErrorDataReceived += (sender, e) => { if (e.Data != null) { lock (lines) { lines.Add(e.Data); } } };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                int waits = 0;
                foreach (string command in new[] { "wait 2" }.Concat(commands).Concat(new[] { "quit" }))
                {
                    if (command.StartsWith("sleep ", StringComparison.Ordinal))
                    {
                        WaitFor(lines, process, waits);
                        Thread.Sleep((int)(double.Parse(command.Substring(6), System.Globalization.CultureInfo.InvariantCulture) * 1000));
                        continue;
                    }
                    if (command.StartsWith("wait ", StringComparison.Ordinal))
                    {
                        waits++;
                    }
                    process.StandardInput.WriteLine(command);
                    process.StandardInput.Flush();
                }
                Assert.True(process.WaitForExit(300000), "the player did not end");
                process.WaitForExit();
            }

            Output output;
            lock (lines)
            {
                output = new Output(lines.ToArray());
            }
            Assert.Contains("World loaded", output.Text);
            Assert.DoesNotContain("[Exception]", output.Text);
            foreach (string command in commands.Where(c => !c.StartsWith("sleep ", StringComparison.Ordinal)))
            {
                Assert.False(output.After(command).StartsWith("error", StringComparison.Ordinal), command + ": " + output.After(command));
            }
            return output;
        }

        // Waits until the player has done that many "wait" commands (it prints "waited" after each).
        private static void WaitFor(List<string> lines, Process process, int waits)
        {
            DateTime limit = DateTime.UtcNow.AddMinutes(3);
            while (DateTime.UtcNow < limit && !process.HasExited)
            {
                lock (lines)
                {
                    if (lines.Count(line => line.StartsWith("waited ", StringComparison.Ordinal)) >= waits)
                    {
                        return;
                    }
                }
                Thread.Sleep(50);
            }
        }

        // What the player printed: each command is echoed as "> command", then its output and the game's log lines.
        private sealed class Output
        {
            private static readonly Regex LogLine = new Regex(@"^\[(Log|Warning|Error|Exception|Assert)\]|^   at |^---");
            private readonly string[] lines;

            public Output(string[] lines)
            {
                this.lines = lines;
                Text = string.Join("\n", lines);
            }

            public string Text { get; private set; }

            // The output of a run of the command (its first, or its last): the lines after its echo up to the next echo,
            // without log lines.
            public string After(string command, bool last = false)
            {
                int index = last ? Array.LastIndexOf(lines, "> " + command) : Array.IndexOf(lines, "> " + command);
                Assert.True(index >= 0, "no output for " + command + "\n" + Text);
                return string.Join("\n", lines.Skip(index + 1)
                    .TakeWhile(line => !line.StartsWith("> ", StringComparison.Ordinal))
                    .Where(line => !LogLine.IsMatch(line)));
            }

            // The value that "state PATH" printed (its first run, or its last), read as T.
            public T State<T>(string path, bool first = false)
            {
                return JSON.Parse<T>(After("state " + path, !first));
            }

            // The values that every run of "state PATH" printed, in order.
            public List<T> States<T>(string path)
            {
                List<T> values = new List<T>();
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i] == "> state " + path)
                    {
                        values.Add(JSON.Parse<T>(string.Join("\n", lines.Skip(i + 1)
                            .TakeWhile(line => !line.StartsWith("> ", StringComparison.Ordinal))
                            .Where(line => !LogLine.IsMatch(line)))));
                    }
                }
                return values;
            }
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
