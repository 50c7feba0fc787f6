using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // The world's life played as a person plays it: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources on a new data folder and takes taps, drags and waits one at a time; the
    // results are read from its "state" and "tree" output and from the screen points that its tap and drag print.
    [Collection("Engine")]
    public class WorldLifeJobsTests : PlayerJobs
    {
        private const string Kitten = "Characters/Kitten";

        // J8: the tabby kitten of the starting town, tapped with its gift ready, gives the gift's coins and a ginger kitten,
        // which comes into the world with its description tooltip (level 1, production 5 % faster); the tabby wanders the
        // grid; its next gift (10-15 s of wall-clock time: the game's timers read the system clock) brings a second ginger
        // kitten: the ginger one goes up to level 2, and on the next start the bakery's bread (one minute) takes 10 % less time.
        [Fact]
        public void J8_Kittens_GiveTheirGiftWanderAndABonusKittenLevelsUp()
        {
            // The first process stops before the second starts, and the game saves on stopping, so
            // the second start finds both kittens.
            using (PlayerProcess player = new PlayerProcess(resources, data))
            {
                Assert.Contains("Kitten [AINavAgent, HarvestableKitten", player.Run("tree Characters"));

                TapWhenOnScreen(player, Kitten);
                player.Run("wait 2");
                long coins = long.Parse(player.Run("state currencies.soft.balance"));
                // The gift's coins, within the range the gift can give.
                Assert.InRange(coins, 510L, 520L);
                Assert.Equal("1", player.Run("state world.kittens.kitten-ginger.level"));
                Assert.Contains("kitten-ginger [Animator", player.Run("tree Characters"));
                string tooltip = player.Run("tree KittenDescriptionToolTip(Clone)");
                Assert.Contains("TitleLabel [TextMeshPro] \"Level 1 kitten\"", tooltip);
                Assert.Contains("BodyLabel [TextMeshPro] \"Production 5% faster\"", tooltip);
                // The tap on the ginger kitten closes its tooltip.
                Assert.StartsWith("tap ", player.Run("tap kitten-ginger"));
                Assert.DoesNotContain("KittenDescriptionToolTip", player.Run("tree UI Root"));

                // The tabby walks: where the player sees it moves while the camera stays (a tap on it now only jiggles it;
                // the point is printed even when it has walked off the screen).
                string before = player.Run("tap " + Kitten + "/kitten-tabby", true);
                // The camera is not moved between the two taps, so a different screen point means
                // the tabby walked.
                player.Run("wait 8");
                string after = player.Run("tap " + Kitten + "/kitten-tabby", true);
                Assert.NotEqual(Point(before), Point(after));

                // The timers read the system clock, so the poll is bounded in wall-clock seconds.
                // If the gift is not ready after 40 s, the tap still goes ahead and the assertions
                // below fail.
                Stopwatch clock = Stopwatch.StartNew();
                // The state prints JSON, so the string value keeps its quotes.
                while (player.Run("state timedrewards.entries.tr-kitten-tabby.s") != "\"RewardReady\"" && clock.Elapsed.TotalSeconds < 40)
                {
                    player.Run("wait 1");
                }
                TapWhenOnScreen(player, Kitten + "/kitten-tabby");
                player.Run("wait 2");
                Assert.Equal("2", player.Run("state world.kittens.kitten-ginger.level"));
                Assert.InRange(long.Parse(player.Run("state currencies.soft.balance")), coins + 10, coins + 20);
                player.AssertNoExceptions();
            }

            // The next start (the game saved when it stopped) has both kittens; bread queued in the bakery is timed with
            // the ginger kitten's bonus.
            using (PlayerProcess player = new PlayerProcess(resources, data))
            {
                string kittens = player.Run("tree Characters");
                Assert.Contains("kitten-ginger [Animator", kittens);
                Assert.Contains("kitten-tabby [Animator", kittens);
                Assert.StartsWith("tap ", player.Run("tap bakery(Clone)"));
                Assert.StartsWith("clicked ", player.Run("click GoodsGrid/goods-bread"));
                // Trim removes the JSON quotes from the timer id.
                string timerId = player.Run("state world.sectors.main.grids.main.placeables.p-bakery.timerid").Trim('"');
                // One minute (60,000 ms) less 10 % gives 54,000 ms.
                Assert.Equal("54000", player.Run("state timers." + timerId + ".interval"));
                player.AssertNoExceptions();
            }
        }

        // J37: the owl, on its perch with no building of its own, barks when tapped: the bark tooltip shows its line and
        // closes by itself. The baker stands at its marker by the bakery. Turning in the bread quest (the player has the two
        // breads) runs its chain: the baker's dialog shows its two lines, a click on it going to the next, then it closes.
        [Fact]
        public void J37_TappingTheOwl_ShowsItsBark()
        {
            // Written to the saved state before the process starts, so the game loads it with the
            // two breads the quest asks for.
            Change("state0.json", state => Data.Set(state, "inventory.goods-bread.count", 2L));
            using (PlayerProcess player = new PlayerProcess(resources, data))
            {
                Assert.Contains("baker [Animator", player.Run("tree baker-home"));
                Assert.Contains("owl [Animator", player.Run("tree owl-perch"));
                Assert.StartsWith("tap ", player.Run("tap owl-perch"));
                string bark = player.Run("tree BarkTechToolTip(Clone)");
                Assert.Contains("MainLabel [TextMeshPro] \"Hoo! Keep the town busy and the kittens happy.\"", bark);
                Assert.Contains("SubLabel [TextMeshPro] \"Complete more quests to unlock Owl\"", bark);
                // Long enough for the bark tooltip to close by itself.
                player.Run("wait 4");
                Assert.DoesNotContain("BarkTechToolTip", player.Run("tree UI Root"));

                player.Run("click q-bake-bread");
                player.Run("click QuestDetailsView(Clone)/completeButton");
                player.Run("wait 3");
                string dialog = player.Run("tree CharacterDialog(Clone)");
                Assert.Contains("DialogLabel [TextMeshPro] \"Fresh bread, just in time! Thank you for baking for the town.\"", dialog);
                // Each click on the dialog moves to its next line. A click on the last line closes
                // it.
                player.Run("click CharacterDialog(Clone)");
                player.Run("wait 1");
                Assert.Contains("\"But my flour is running low. Could you grow some wheat on the farm?\"", player.Run("tree CharacterDialog(Clone)"));
                player.Run("click CharacterDialog(Clone)");
                player.Run("wait 1");
                Assert.DoesNotContain("CharacterDialog", player.Run("tree UI Root"));
                player.AssertNoExceptions();
            }
        }

        // J40: a drag from the town hall towards the bakery moves the camera so that the town hall follows the pointer; the
        // mouse wheel zooms in and out; a tap on a building focuses the camera on it, bringing it to the middle of the screen
        // (1280 x 720).
        [Fact]
        public void J40_DraggingMovesZoomingChangesAndFocusingCentresTheCamera()
        {
            using (PlayerProcess player = new PlayerProcess(resources, data))
            {
                float[][] first = Points(player.Run("drag townhall(Clone) bakery(Clone)"));
                player.Run("wait 2");
                float[][] back = Points(player.Run("drag bakery(Clone) townhall(Clone)"));
                float[] from = first[0];
                float[] to = first[1];
                float[] townhall = back[1];
                // The town hall's later point minus the drag's start, projected onto the drag's
                // direction: how far it moved along the drag. For a drag from (400, 300) to (800,
                // 300) and a town hall later at (700, 310): (300·400 + 10·0) / 400 = 300, which is
                // more than 0.3 · 400 = 120. A drag of zero length divides by zero, and the
                // assertion fails.
                float along = ((townhall[0] - from[0]) * (to[0] - from[0]) + (townhall[1] - from[1]) * (to[1] - from[1])) / Distance(to, from);
                Assert.True(along > 0.3f * Distance(to, from), "the drag went from " + Show(from) + " to " + Show(to) + "; then the town hall was at " + Show(townhall));

                // The wheel turned towards the player zooms in, the other way out: the two buildings' screen points draw
                // apart, then together.
                player.Run("wait 2");
                Assert.StartsWith("scroll -0.04 at ", player.Run("scroll townhall(Clone) -0.04"));
                player.Run("wait 2");
                // A drag prints both buildings' points. The distance between them does not change
                // with the pan the drag makes, only with the zoom.
                float[][] zoomedIn = Points(player.Run("drag bakery(Clone) townhall(Clone)"));
                Assert.True(Distance(zoomedIn[0], zoomedIn[1]) > 1.3f * Distance(back[0], back[1]),
                    "apart by " + Distance(back[0], back[1]) + " before zooming in, by " + Distance(zoomedIn[0], zoomedIn[1]) + " after");
                player.Run("wait 2");
                Assert.StartsWith("scroll 1 at ", player.Run("scroll bakery(Clone) 1"));
                player.Run("wait 2");
                float[][] zoomedOut = Points(player.Run("drag bakery(Clone) townhall(Clone)"));
                Assert.True(Distance(zoomedOut[0], zoomedOut[1]) < 0.8f * Distance(zoomedIn[0], zoomedIn[1]),
                    "apart by " + Distance(zoomedIn[0], zoomedIn[1]) + " before zooming out, by " + Distance(zoomedOut[0], zoomedOut[1]) + " after");

                player.Run("wait 2");
                float[] bakery = Point(player.Run("tap bakery(Clone)"));
                // 640 is the middle of the 1280-pixel-wide screen. The first tap must find the
                // bakery away from it, or the focus would prove nothing.
                Assert.True(Math.Abs(bakery[0] - 640f) > 20f, "bakery at " + Show(bakery));
                player.Run("wait 2");
                bakery = Point(player.Run("tap bakery(Clone)"));
                // After the focus, the bakery is within 5 px of the middle horizontally and within
                // 40 px of 360, the middle of the 720-pixel height.
                Assert.True(Math.Abs(bakery[0] - 640f) < 5f && Math.Abs(bakery[1] - 360f) < 40f, "bakery at " + Show(bakery));
                player.AssertNoExceptions();
            }
        }

        // Taps the object once it is on the screen (a kitten walks about), waiting half a second between tries. (The game
        // looks for kittens first, so a building in front of one does not take the tap.)
        private static void TapWhenOnScreen(PlayerProcess player, string path)
        {
            // Up to 120 tries, half a second apart: about a minute of game waits.
            for (int i = 0; i < 120; i++)
            {
                string output = player.Run("tap " + path, true);
                if (output.StartsWith("tap ", StringComparison.Ordinal))
                {
                    return;
                }
                player.Run("wait 0.5");
            }
            // Reached only when none of the 120 taps hit.
            Assert.Fail(path + " never came on the screen");
        }

        // The screen point that a tap or drag printed ("at (x, y)"), also printed when the object is off the screen.
        private static float[] Point(string output)
        {
            // The minus sign is allowed because a point off the screen can be negative.
            Match match = Regex.Match(output, @"at \((-?[0-9.]+), (-?[0-9.]+)\)");
            Assert.True(match.Success, output);
            return Point(match);
        }

        // The two screen points that a drag printed.
        private static float[][] Points(string output)
        {
            MatchCollection matches = Regex.Matches(output, @"at \((-?[0-9.]+), (-?[0-9.]+)\)");
            // A drag must print exactly two points: where it started and where it ended.
            Assert.True(matches.Count == 2, output);
            return new[] { Point(matches[0]), Point(matches[1]) };
        }

        private static string Show(float[] point)
        {
            // The invariant culture keeps the decimal point a dot in the messages, whatever the
            // machine's locale.
            return "(" + point[0].ToString(CultureInfo.InvariantCulture) + ", " + point[1].ToString(CultureInfo.InvariantCulture) + ")";
        }

        private static float[] Point(Match match)
        {
            // The output prints dots for decimals, so it is parsed with the invariant culture.
            return new[]
            {
                float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
                float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture),
            };
        }

        private static float Distance(float[] a, float[] b)
        {
            return (float)Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]));
        }
    }
}
