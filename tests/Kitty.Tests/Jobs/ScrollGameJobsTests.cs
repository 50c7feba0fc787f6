using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Scroll game jobs played as a person plays them: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources on a new data folder and runs taps, clicks and waits; the results are
    // read from its "state" and "tree" output. Each job runs in its own player process, as one start of the game.
    [Collection("Engine")]
    public class ScrollGameJobsTests : PlayerJobs
    {

        // J10: a tap on the fishing pond starts the scroll game "fishing" (its UI with the rod and the net); the rod dragged
        // onto a fish in the pond catches it (a trout or a wild fish, by the game's spawn curves) into the inventory; the
        // net's buy more button opens the fishing shop, which sells a net for 2 premium currency; closing the game and
        // its end popup ends the fishing action.
        [Fact]
        public void J10_FishingPond_CatchesFishAndSellsTools()
        {
            // The rod is dragged onto a fish in the first chunk; the net is bought from the shop
            // the game opens.
            PlayerOutput output = Play(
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
            // Which fish is caught depends on the spawn curves, so only the sum of trouts and wild
            // fish is pinned.
            Assert.Equal(4L, Data.Opt<long>(inventory, "fish-trout.count", 0L) + Data.Opt<long>(inventory, "fish-wild.count", 0L));
            // The net costs 2 premium currency.
            Assert.Equal(23L, output.State<long>("currencies.premium.balance"));
            Assert.Equal(1L, output.State<long>("inventory.fishing-net.count"));
            // Once the end popup is dismissed, the fishing UI is gone from the world UI.
            Assert.DoesNotContain("FishingUI(Clone)", output.After("tree WorldUI(Clone)"));
        }

        // J11: the game's definition lays out chunks of catchables and obstacles in its 3D scene; with no fish in the game
        // camera's view it scrolls on by its no-target distance (10 units); the rod dragged onto a fish catches it (score 1)
        // and moves the game on by the rod's 10 units; closing the game shows the end popup with the one catch.
        // The Christmas event's game (its dates set around now) moves on one cocoa at a time: with none, the out of energy
        // popup sells 3 for 3 premium currency, and the purchase moves the game on once (2 cocoa left); the moves over, a
        // mouse is caught with the net and counted.
        [Fact]
        public void J11_ScrollGame_ScrollsChunksCatchesWithToolsAndCountsTheCatches()
        {
            // Unix seconds; 86400 is one day.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The four times are set to 7 days and 1 day before now and 30 and 37 days after, so
            // now lies between s and e.
            Change("config0.json", config => Data.Set(config, "shindigs.e.christmas2017.t", new Dictionary<string, object>
            {
                { "p", now - 7 * 86400 }, { "s", now - 86400 }, { "e", now + 30 * 86400 }, { "c", now + 37 * 86400 },
            }));
            PlayerOutput output = Play(
                "tap pond(Clone)", "wait 2", "tree FishingScene",
                "click StartButton", "wait 3", "state fishing.distance",
                "drag RodIcon Chunk0/sg-fish(Clone)", "wait 3",
                "state fishing", "tree ScoreLabel", "tree Chunk0",
                "click CloseButton", "wait 1", "tree EndPopup", "click OkButton", "wait 2",
                "scroll townhall(Clone) 0.5", "wait 1", "tap OrdersTouchPoint", "wait 1", "click MiniGameTab", "wait 1",
                "click PlayButton", "wait 2", "click ChristmasUI(Clone)/StartPopup/StartButton", "wait 1",
                "click OutOfEnergyPopup/BuyButton", "click HCSpendConfirmationTooltip(Clone)/confirmButton",
                "state currencies.premium.balance", "state inventory.xmas17-cocoa.count", "wait 4",
                "drag \"NetIcon\" \"ChristmasScene/Chunks/Chunk0/sg-mouse(Clone)\"", "wait 3", "state christmas");

            string scene = output.After("tree FishingScene");
            Assert.Contains("Chunk0 [ChunkView]", scene);
            Assert.Contains("Chunk1 [ChunkView]", scene);
            Assert.Contains("sg-fish(Clone) [CatchableView, BoxCollider]", scene);
            Assert.Contains("sg-log(Clone) [ObstacleView, BoxCollider]", scene);
            // With no fish in view, the game has scrolled the no-target distance of 10.
            Assert.Equal(10.0, output.State<double>("fishing.distance"), 3);
            Dictionary<string, object> game = output.State<Dictionary<string, object>>("fishing");
            // 10 from scrolling plus the rod's 10 after the catch gives 20.
            Assert.Equal(20.0, Data.Opt<double>(game, "distance", 0.0), 3);
            Assert.Equal(1L, Data.Opt<long>(game, "numcatches", 0L));
            Assert.Single(Data.Opt<List<object>>(game, "chunks.0.caught", null));
            Assert.Contains("ScoreLabel [TextMeshPro] \"1\"", output.After("tree ScoreLabel"));
            // Exactly one catchable remains in chunk 0 after the catch.
            Assert.Single(output.After("tree Chunk0").Split('\n').Where(line => line.Contains("[CatchableView")));
            Assert.Contains("Points [TextMeshPro] \"x1\"", output.After("tree EndPopup"));
            // The 3 cocoa cost 3 premium currency, taken from the balance this start begins with.
            Assert.Equal(22L, output.State<long>("currencies.premium.balance"));
            // 3 bought, minus one move, leaves 2.
            Assert.Equal(2L, output.State<long>("inventory.xmas17-cocoa.count"));
            Assert.Equal(1L, Data.Opt<long>(output.State<Dictionary<string, object>>("christmas"), "numcatches", 0L));
        }
    }
}
