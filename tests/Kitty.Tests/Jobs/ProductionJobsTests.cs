using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Production jobs played as a person plays them: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources on a new data folder and runs taps, clicks, drags and waits; the results
    // are read from its "state" and "tree" output. Each job runs in its own player process, as one start of the game.
    [Collection("Engine")]
    public class ProductionJobsTests : PlayerJobs
    {
        /// <summary>
        /// Ends with a dot, so a placeable's id and field are appended to it directly.
        /// </summary>
        private const string Placeables = "world.sectors.main.grids.main.placeables.";

        // J5: the bakery's menu queues bread (two wheat taken) in the first of its two free slots, sells a third slot for
        // coins, queues a second bread, rushes both for premium currency, and taps on the bakery collect the breads (with
        // experience). (Baking takes the bread's minute of wall-clock time: the game's timers read the system clock.) At the
        // next start, the cowpasture's animal production menu is fed wheat (a click on the feed queues milk), its slot in
        // production (its timer and rush cost shown, the locked slots' prices with their icon) rushes the milk, which leaves
        // the slot without them, and taps on the cowpasture collect it.
        [Fact]
        public void J5_Bakery_QueuesSellsASlotRushesAndCollects()
        {
            PlayerOutput output = Play(
                "tap bakery(Clone)", "click GoodsGrid/goods-bread",
                "state " + Placeables + "p-bakery.queuedgoodids", "state inventory.goods-wheat.count",
                "click BuySlotButton",
                "state " + Placeables + "p-bakery.queuesize", "state currencies.soft.balance",
                "click GoodsGrid/goods-bread", "click RushButton",
                "state currencies.premium.balance", "state " + Placeables + "p-bakery",
                "tap bakery(Clone)", "tap bakery(Clone)", "tap bakery(Clone)", "wait 2",
                "state inventory.goods-bread.count", "state account.xp");

            Assert.Equal(new object[] { "goods-bread" }, output.State<List<object>>(Placeables + "p-bakery.queuedgoodids"));
            // The first bread's two wheat are taken; this is read before the second bread is
            // queued.
            Assert.Equal(4L, output.State<long>("inventory.goods-wheat.count"));
            Assert.Equal(3L, output.State<long>(Placeables + "p-bakery.queuesize"));
            // 500 coins at the start (as J6 reads them) less the slot's 50.
            Assert.Equal(450L, output.State<long>("currencies.soft.balance"));
            // Only checks that premium currency was spent; the cost of rushing two breads is not
            // pinned.
            Assert.True(output.State<long>("currencies.premium.balance") < 25L);
            Dictionary<string, object> bakery = output.State<Dictionary<string, object>>(Placeables + "p-bakery");
            Assert.False(bakery.ContainsKey("queuedgoodids"));
            Assert.Equal(2, Data.Opt<List<object>>(bakery, "completedgoodids", null).Count);
            // The collected two plus one bread at the start; J9 gets the same 3 from 1 + 1 + its
            // bonus bread.
            Assert.Equal(3L, output.State<long>("inventory.goods-bread.count"));
            Assert.Equal(6L, output.State<long>("account.xp"));

            // The same data folder, so this is the next start of the same player, with the state
            // saved by the first run.
            PlayerOutput pasture = Play(
                "tap cowpasture(Clone)", "click animalproductionbuildingmenu(Clone)/goods-milk",
                "state " + Placeables + "cowpasture.queuedgoodids", "state inventory.goods-wheat.count",
                "tree animalproductionbuildingmenu(Clone)/Slots",
                "click animalproductionbuildingmenu(Clone)/Slots/Slot1", "tree animalproductionbuildingmenu(Clone)/Slots",
                "tap cowpasture(Clone)", "tap cowpasture(Clone)", "wait 2", "state inventory.goods-milk.count");

            Assert.Equal(new object[] { "goods-milk" }, pasture.State<List<object>>(Placeables + "cowpasture.queuedgoodids"));
            // The first tree is read before the rush and the last one after it.
            string inProduction = pasture.After("tree animalproductionbuildingmenu(Clone)/Slots");
            Assert.Contains("Timer [", inProduction);
            Assert.Contains("RushCost [", inProduction);
            // The tree prints the text in quotes, with the inner quotes backslash-escaped.
            Assert.Contains("UnlockCost [TextMeshPro, UIStateElement] \"50 <sprite name=\\\"soft-currency-icon\\\">\"", inProduction);
            Assert.Contains("UnlockCost [TextMeshPro, UIStateElement] \"100 <sprite name=\\\"soft-currency-icon\\\">\"", inProduction);
            string rushed = pasture.After("tree animalproductionbuildingmenu(Clone)/Slots", true);
            Assert.DoesNotContain("Timer", rushed);
            Assert.DoesNotContain("RushCost", rushed);
            // 4 wheat, less 2 for the second bread, less 1 for the milk's feed, leaves 1.
            Assert.Equal(1L, pasture.State<long>("inventory.goods-wheat.count"));
            Assert.Equal(1L, pasture.State<long>("inventory.goods-milk.count"));
        }

        // J6: a crop dragged from the farm menu over the plots is planted on each empty one it passes (five coins a plot),
        // rushed for premium currency through the plot's tooltip and its confirmation, and the sickle dragged over the ripe
        // plot harvests it (wheat and experience). (Growing takes the crop's 30 s of wall-clock time: the plots read the
        // system clock.)
        [Fact]
        public void J6_Farm_PlantsRushesAndHarvests()
        {
            PlayerOutput output = Play(
                "tap farm(Clone)", "wait 1", "drag Item1 Plot1", "wait 1",
                "state " + Placeables + "p-farm.plots", "state currencies.soft.balance",
                "tap Plot1", "click FarmPlotStatusTooltip(Clone)/Container/RushButton", "click HCSpendConfirmationTooltip(Clone)/confirmButton",
                "state currencies.premium.balance",
                "tap Plot1", "tap Plot1", "drag HarvestTool Plot1", "wait 2",
                "state " + Placeables + "p-farm.plots.0", "state inventory.goods-wheat.count", "state account.xp");

            Dictionary<string, object> plots = output.State<Dictionary<string, object>>(Placeables + "p-farm.plots");
            Assert.Equal("goods-wheat", Data.Opt<string>(plots, "0.good", null));
            // How many plots the drag passes is not fixed, so the coins are checked per plot
            // planted: 3 plots leave 485.
            int planted = plots.Keys.Count(plot => Data.Opt<string>(plots, plot + ".good", null) == "goods-wheat");
            Assert.Equal(500L - 5 * planted, output.State<long>("currencies.soft.balance"));
            // 25 at the start less the rush.
            Assert.Equal(24L, output.State<long>("currencies.premium.balance"));
            // A harvested plot keeps its "good" key with an empty value; if the key were missing,
            // this would read null and fail.
            Assert.Equal("", Data.Opt<string>(output.State<Dictionary<string, object>>(Placeables + "p-farm.plots.0"), "good", null));
            Assert.Equal(7L, output.State<long>("inventory.goods-wheat.count"));
            Assert.Equal(1L, output.State<long>("account.xp"));
        }

        // J7: the apple tree's basket collects its ripe apples; the tree grows again, its timer rushes the growth for premium
        // currency (after the confirmation), and the basket collects the new apples.
        [Fact]
        public void J7_AppleTree_CollectsRushesAndCollectsAgain()
        {
            PlayerOutput output = Play(
                "tap appletree(Clone)", "click HarvestTool", "wait 2",
                "state inventory.goods-apple.count", "state " + Placeables + "p-appletree.growing_state",
                "click InstantCompleteButton", "click HCSpendConfirmationTooltip(Clone)/confirmButton",
                "state currencies.premium.balance", "state " + Placeables + "p-appletree.growing_state",
                "click HarvestTool", "wait 2",
                "state inventory.goods-apple.count");

            // first: true reads the run before the rush; the other reads take the last run.
            Assert.Equal(3L, output.State<long>("inventory.goods-apple.count", first: true));
            Assert.Equal("not_grown", output.State<string>(Placeables + "p-appletree.growing_state", first: true));
            Assert.Equal(24L, output.State<long>("currencies.premium.balance"));
            Assert.Equal("ready_to_harvest", output.State<string>(Placeables + "p-appletree.growing_state"));
            Assert.Equal(6L, output.State<long>("inventory.goods-apple.count"));
        }

        // J9: the feeding station's cat selector leads to the baker; feeding it two trout in the feeding scene raises the
        // bakery's mastery to level 1, the level up popup shows it, and its production bonus (certain the first time) gives
        // a second bread with the next one collected.
        [Fact]
        public void J9_Feeding_TroutRaisesTheBakerysMastery()
        {
            PlayerOutput output = Play(
                "tap feedingstation(Clone)", "wait 1", "click CatEntry(Clone)", "wait 1",
                "tree FeedingMenu(Clone)",
                "click fish-trout", "click fish-trout", "wait 1",
                "state inventory.fish-trout.count", "state " + Placeables + "p-bakery.bonuslevel", "state " + Placeables + "p-bakery.ab",
                "tree FeedingLevelUpPopup(Clone)",
                "wait 6", "click FeedingMenu(Clone)/CloseButton", "wait 1",
                "tap bakery(Clone)", "click GoodsGrid/goods-bread", "click RushButton", "tap bakery(Clone)", "tap bakery(Clone)", "wait 2",
                "state inventory.goods-bread.count");

            Assert.Contains("fish-trout [FeedingMenuFishEntry", output.After("tree FeedingMenu(Clone)"));
            Assert.Equal(1L, output.State<long>("inventory.fish-trout.count"));
            Assert.Equal(1L, output.State<long>(Placeables + "p-bakery.bonuslevel"));
            // When "production" is missing, the default false fails the check.
            Assert.True(Data.Opt<bool>(output.State<Dictionary<string, object>>(Placeables + "p-bakery.ab"), "production", false));
            Assert.Contains("Level [TextMeshPro] \"1\"", output.After("tree FeedingLevelUpPopup(Clone)"));
            // One bread at the start, plus the rushed bread and its bonus bread.
            Assert.Equal(3L, output.State<long>("inventory.goods-bread.count"));
        }
    }
}
