using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Scroll game jobs (issue 16) played as a person plays them: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources on a new data folder and runs taps, clicks and waits; the results are
    // read from its "state" and "tree" output. Each job runs in its own player process, as one start of the game.
    [Collection("Engine")]
    public class ScrollGameJobsTests : IDisposable
    {
        private readonly string resources;
        private readonly string data;

        public ScrollGameJobsTests()
        {
            resources = Path.Combine(FindRepository(), "src", "Resources");
            data = Path.Combine(Path.GetTempPath(), "kitty-jobs-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
        }

        // J10: a tap on the fishing pond starts the scroll game "fishing" (its UI with the rod and the net); the rod dragged
        // onto a fish in the pond catches it (a trout or a wild fish, by the game's spawn curves) into the inventory; the
        // net's buy more button opens the fishing shop, which sells a net for 2 premium currency; closing the game and
        // its end popup ends the fishing action.
        [Fact]
        public void J10_FishingPond_CatchesFishAndSellsTools()
        {
            Output output = Play(
                "tap pond(Clone)", "wait 2", "tree FishingUI(Clone)",
                "click StartButton", "wait 3", "drag RodIcon Chunk0/sg-fish(Clone)", "wait 3",
                "state inventory",
                "click BuyMoreButton", "wait 1", "click BuyButton", "state currencies.premium.balance", "state inventory.fishing-net.count",
                "click FishingShopUI(Clone)/CloseButton", "wait 1",
                "click CloseButton", "wait 1", "click OkButton", "wait 2", "tree WorldUI(Clone)");

            string ui = output.After("tree FishingUI(Clone)");
            Assert.Contains("Rod [SGToolView]", ui);
            Assert.Contains("Net [SGToolView]", ui);
            Dictionary<string, object> inventory = output.State<Dictionary<string, object>>("inventory");
            Assert.Equal(4L, Data.Opt<long>(inventory, "fish-trout.count", 0L) + Data.Opt<long>(inventory, "fish-wild.count", 0L));
            Assert.Equal(23L, output.State<long>("currencies.premium.balance"));
            Assert.Equal(1L, output.State<long>("inventory.fishing-net.count"));
            Assert.DoesNotContain("FishingUI(Clone)", output.After("tree WorldUI(Clone)"));
        }

        // J11: the game's definition lays out chunks of catchables and obstacles in its 3D scene; with no fish in the game
        // camera's view it scrolls on by its no-target distance (10 units); the rod dragged onto a fish catches it (score 1)
        // and moves the game on by the rod's 10 units; closing the game shows the end popup with the one catch.
        [Fact]
        public void J11_ScrollGame_ScrollsChunksCatchesWithToolsAndCountsTheCatches()
        {
            Output output = Play(
                "tap pond(Clone)", "wait 2", "tree FishingScene",
                "click StartButton", "wait 3", "state fishing.distance",
                "drag RodIcon Chunk0/sg-fish(Clone)", "wait 3",
                "state fishing", "tree ScoreLabel", "tree Chunk0",
                "click CloseButton", "wait 1", "tree EndPopup");

            string scene = output.After("tree FishingScene");
            Assert.Contains("Chunk0 [ChunkView]", scene);
            Assert.Contains("Chunk1 [ChunkView]", scene);
            Assert.Contains("sg-fish(Clone) [CatchableView, BoxCollider]", scene);
            Assert.Contains("sg-log(Clone) [ObstacleView, BoxCollider]", scene);
            Assert.Equal(10.0, output.State<double>("fishing.distance"), 3);
            Dictionary<string, object> game = output.State<Dictionary<string, object>>("fishing");
            Assert.Equal(20.0, Data.Opt<double>(game, "distance", 0.0), 3);
            Assert.Equal(1L, Data.Opt<long>(game, "numcatches", 0L));
            Assert.Single(Data.Opt<List<object>>(game, "chunks.0.caught", null));
            Assert.Contains("ScoreLabel [TextMeshPro] \"1\"", output.After("tree ScoreLabel"));
            Assert.Single(output.After("tree Chunk0").Split('\n').Where(line => line.Contains("[CatchableView")));
            Assert.Contains("Points [TextMeshPro] \"x1\"", output.After("tree EndPopup"));
        }

        // Starts the player program on a new data folder, waits a second in the world, runs the commands and quits.
        private Output Play(params string[] commands)
        {
            string commandFile = Path.Combine(Path.GetTempPath(), "kitty-jobs-commands-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(commandFile, new[] { "wait 1" }.Concat(commands).Concat(new[] { "quit" }));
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
                    string text = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(300000), "the player did not end");
                    Output output = new Output(text + error.Result);
                    Assert.Contains("World loaded", output.Text);
                    Assert.DoesNotContain("[Exception]", output.Text);
                    foreach (string command in commands)
                    {
                        Assert.False(output.After(command).StartsWith("error", StringComparison.Ordinal), command + ": " + output.After(command));
                    }
                    return output;
                }
            }
            finally
            {
                File.Delete(commandFile);
            }
        }

        // What the player printed: each command is echoed as "> command", then its output and the game's log lines.
        private sealed class Output
        {
            private readonly string[] lines;

            public Output(string text)
            {
                Text = text;
                lines = text.Replace("\r", "").Split('\n');
            }

            public string Text { get; private set; }

            // The output of the first run of the command: the lines after its echo up to the next echo, without log lines.
            public string After(string command)
            {
                int index = Array.IndexOf(lines, "> " + command);
                Assert.True(index >= 0, "no output for " + command + "\n" + Text);
                return string.Join("\n", lines.Skip(index + 1)
                    .TakeWhile(line => !line.StartsWith("> ", StringComparison.Ordinal))
                    .Where(line => !line.StartsWith("[", StringComparison.Ordinal) && !line.StartsWith("   at ", StringComparison.Ordinal)));
            }

            // The value that "state PATH" printed (its last run, or its first), read as T.
            public T State<T>(string path, bool first = false)
            {
                int index = first ? Array.IndexOf(lines, "> state " + path) : Array.LastIndexOf(lines, "> state " + path);
                Assert.True(index >= 0, "no output for state " + path + "\n" + Text);
                string json = string.Join("\n", lines.Skip(index + 1).TakeWhile(line => !line.StartsWith("> ", StringComparison.Ordinal)));
                return JSON.Parse<T>(json);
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
