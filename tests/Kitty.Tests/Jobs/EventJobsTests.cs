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
    // The Christmas 2017 event, ads and CRM offers (issue 19) played as a person plays them: the player program (stubs/Player,
    // built next to the tests) starts the game from the project's Resources on a new data folder and runs taps, clicks and
    // waits; the results are read from its "state" and "tree" output. Each job runs in its own player process.
    [Collection("Engine")]
    public class EventJobsTests : IDisposable
    {
        private readonly string resources;
        private readonly string data;

        public EventJobsTests()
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

        // J31: the ad station (brought on screen by zooming out) shows the ad offers; the rewarded video (the stand-in's blank
        // one, ending at once) grants its loot (25 coins, 30 experience) in the reward menu, whose button watches another
        // (levels 2 and 3 are reached, with 50 coins and 5 gems; then a customer message greets the idle player); the
        // placement allows two views a day, so then the video panel has no offer, while the offerwall still opens. The HUD's
        // ad button offers its own placement's video (one a day): watched, it grants the loot and the button goes away.
        [Fact]
        public void J31_AdStation_RewardedVideosGrantLootUpToTheDailyLimit()
        {
            Output output = Play(
                "scroll townhall(Clone) 0.5", "wait 1", "tap adstation(Clone)", "wait 1",
                "tree AdOptions(Clone)", "click AdOptions(Clone)/VideoPanel/WatchButton", "wait 2",
                "tree RewardedVideo(Clone)", "click RewardedVideo(Clone)/MainButton", "wait 2",
                "click RewardedVideo(Clone)/MainButton", "wait 3",
                "click LevelUpPopup(Clone)/DoneButton", "wait 2", "click LevelUpPopup(Clone)/DoneButton", "wait 2",
                "click CMWelcome(Clone)/CloseButton", "wait 1",
                "tap adstation(Clone)", "wait 1", "tree AdOptions(Clone)/VideoPanel",
                "click AdOptions(Clone)/OfferwallPanel/ShowButton", "wait 1", "click AdOptions(Clone)/CloseButton", "wait 1",
                "click AdButton", "wait 2", "tree UI Root/WorldUI(Clone)/RewardedVideo(Clone)", "click UI Root/WorldUI(Clone)/RewardedVideo(Clone)/MainButton", "wait 2",
                "tree UI Root/WorldUI(Clone)/HUD/AdsRegion",
                "state currencies.soft.balance", "state account.level", "state ads.rv.rv-station.w", "state ads.rv.rv-hud.w");

            Assert.Contains("badgeText [TextMeshPro] \"25\"", output.After("tree AdOptions(Clone)"));
            Assert.Contains("RewardedItem [ItemIcon]", output.After("tree RewardedVideo(Clone)"));
            Assert.Equal(625L, output.State<long>("currencies.soft.balance"));
            Assert.Contains("MainButton", output.After("tree UI Root/WorldUI(Clone)/RewardedVideo(Clone)"));
            Assert.Single(output.State<List<object>>("ads.rv.rv-hud.w"));
            Assert.DoesNotContain("AdButton", output.After("tree UI Root/WorldUI(Clone)/HUD/AdsRegion"));
            Assert.Equal(3L, output.State<long>("account.level"));
            Assert.Equal(2, output.State<List<object>>("ads.rv.rv-station.w").Count);
            Assert.Contains("badgeText [TextMeshPro] \"\"", output.After("tree AdOptions(Clone)/VideoPanel"));
        }

        // J34: CRM and customer messages start at level 3, reached here by two rewarded videos. Back in the idle world, the
        // customer message for an idle player shows once and is counted as viewed. At the next launch the CRM's game_launch
        // sale shows the starter pack (its kitten and premium currency); its purchase goes to the store stand-in, which
        // answers unpaid (nothing granted; the failure is shown); then the map_sale badge shows in the HUD, and a click on it
        // brings the map_ready starter pack badge.
        [Fact]
        public void J34_IdleCustomerMessageThenCrmSaleAndBadgesAtLaunch()
        {
            Output first = Play(
                "scroll townhall(Clone) 0.5", "wait 1", "tap adstation(Clone)", "wait 1",
                "click AdOptions(Clone)/VideoPanel/WatchButton", "wait 2", "click RewardedVideo(Clone)/MainButton", "wait 2",
                "click RewardedVideo(Clone)/MainButton", "wait 3",
                "click LevelUpPopup(Clone)/DoneButton", "wait 2", "click LevelUpPopup(Clone)/DoneButton", "wait 2",
                "tree CMWelcome(Clone)", "click CMWelcome(Clone)/CloseButton", "wait 1",
                "state account.level", "state customermessages.entries.cm-welcome.cvs");

            Assert.Equal(3L, first.State<long>("account.level"));
            Assert.Contains("Welcome back! The town missed you.", first.After("tree CMWelcome(Clone)"));
            Assert.Equal(1L, first.State<long>("customermessages.entries.cm-welcome.cvs"));

            Output output = Play(
                "wait 1", "tree StarterPack(Clone)", "click StarterPack(Clone)/PurchaseButton", "wait 2",
                "tree IAPShopConfirmationMenu(Clone)", "click IAPShopConfirmationMenu(Clone)/OkButton", "wait 2",
                "tree HUD/SalesRegion", "click HUD/SalesRegion/saleButton", "wait 2", "tree UI Root/WorldUI(Clone)/HUD/SalesRegion",
                "state currencies.premium.balance");

            Assert.Contains("GemCountLabel [TextMeshPro] \"x100\"", output.After("tree StarterPack(Clone)"));
            Assert.Contains("LargeLabel [TextMeshPro] \"Purchase failed\"", output.After("tree IAPShopConfirmationMenu(Clone)"));
            Assert.Equal(30L, output.State<long>("currencies.premium.balance"));
            Assert.Contains("saleButton [CRMSaleBadge]", output.After("tree HUD/SalesRegion"));
            Assert.DoesNotContain("starterPackButton", output.After("tree HUD/SalesRegion"));
            Assert.Contains("starterPackButton [CRMStarterPackBadge]", output.After("tree UI Root/WorldUI(Clone)/HUD/SalesRegion"));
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
