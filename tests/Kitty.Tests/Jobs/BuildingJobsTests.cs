using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Building jobs played as a person plays them: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources on a new data folder and runs taps, clicks, drags and waits, one line
    // at a time on its standard input; the results are read from its "state" and "tree" output. The game's world timers
    // run on the system clock, so a construction or a spawn takes its seconds of wall-clock time: "sleep N" (a pause of
    // the test, not a command) lets them pass while the player waits for its next line.
    [Collection("Engine")]
    public class BuildingJobsTests : PlayerJobs
    {
        /// <summary>
        /// Ends with a dot so a placeable id can be appended; TrimEnd('.') gives the path of the
        /// whole placeables map.
        /// </summary>
        private const string Placeables = "world.sectors.main.grids.main.placeables.";

        protected override string FirstWait { get { return "wait 2"; } }

        // J1: the shop's well first stands where the camera looks (the camera stays put, in the middle of the screen), on a
        // taken spot: a tap there is refused (nothing paid, the shop opens again); dragged to a free spot it is placed and
        // paid for, and starts its construction. A road from the shop (free), dragged to a free cell, is one tile; a tap on
        // another free cell adds the next; the coins stay as they were.
        [Fact]
        public void J1_BuildFromTheShop_PaysOnAFreeSpot_RefusesATakenOne()
        {
            PlayerOutput output = Play(
                "click ShopButton", "click shop-well", "tap well(Clone)", "wait 1",
                "state currencies.soft.balance", "state " + Placeables + "well", "tree PlaceableShop(Clone)",
                "click shop-well", "wait 1", "drag well(Clone) build-spot", "wait 1",
                "state currencies.soft.balance", "state " + Placeables + "well", "tree Placeables",
                "click ShopButton", "tree shop-road-dirt", "click shop-road-dirt", "wait 1", "drag road-dirt(Clone) build-spot-2", "wait 1",
                "tap baker-home", "wait 1", "state " + Placeables.TrimEnd('.'), "state currencies.soft.balance");

            // An x of 640 is where the camera looks; the y is not pinned.
            Assert.StartsWith("tap well(Clone) at (640, ", output.After("tap well(Clone)"));
            // The first balance printed, after the refused tap: still 500, nothing paid.
            Assert.Equal(500L, output.State<long>("currencies.soft.balance", true));
            Assert.Equal("null", output.After("state " + Placeables + "well"));
            Assert.Contains("shop-well [PlaceableShopItem", output.After("tree PlaceableShop(Clone)"));
            // 500 less the well's 20; the free road tiles laid after it leave 480 as it was.
            Assert.Equal(480L, output.State<long>("currencies.soft.balance"));
            Dictionary<string, object> well = output.State<Dictionary<string, object>>(Placeables + "well");
            Assert.Equal(52L, Data.Opt<long>(well, "anchorcellindex", -1L));
            Assert.Equal("Constructing", Data.Opt<string>(well, "buildingstate", null));
            Assert.Contains("well(Clone) [Placeable, BoxCollider, StaticBuilding]", output.After("tree Placeables"));
            Dictionary<string, object> placeables = output.State<Dictionary<string, object>>(Placeables.TrimEnd('.'));
            // Counts over the whole map, so the four include road tiles the town already had
            // besides the two laid here.
            Assert.Equal(4, placeables.Values.Count(placeable => Data.Opt<string>(placeable, "placeableid", null) == "road-dirt"));
            Assert.Contains("Cost [TextMeshPro] \"Free\"", output.After("tree shop-road-dirt"));
        }

        // J1: a long press on a building opens its edit menu. The town's flowers, stored, are offered free in the shop. A new
        // well, long-pressed while it constructs (a tap first closes its construction timer), is stored: its construction is
        // rushed first, for one premium, then it leaves the grid and waits in the inventory. The bakery is dragged next to
        // its baker, turned and confirmed there; dragged again onto the town hall (only cancel is offered) and the edit
        // cancelled, it stays where it was.
        [Fact]
        public void J1_LongPressABuilding_StoresIt_OrMovesAndTurnsIt_OrCancels()
        {
            PlayerOutput output = Play(
                "drag Placeables/pond(Clone) Placeables/feedingstation(Clone)", "wait 1", "hold deco-flowers(Clone) 1.5",
                "click StoreButton", "wait 1", "click ShopButton", "tree shop-deco-flowers",
                "click shop-well", "wait 1", "drag well(Clone) build-spot", "tap well(Clone)",
                "hold well(Clone) 1.5", "tree editplaceablemenu(Clone)", "click StoreButton",
                "tree SpendToContinuePopup(Clone)", "click SpendToContinuePopup(Clone)/SpendButton", "wait 1",
                "state " + Placeables + "well", "state inventory.well.count", "state currencies.premium.balance",
                "hold bakery(Clone) 1.5", "drag bakery(Clone) baker-home", "click RotateButton", "click ConfirmButton", "wait 1",
                "state " + Placeables + "p-bakery",
                "hold bakery(Clone) 2", "drag bakery(Clone) townhall(Clone)", "tree editplaceablemenu(Clone)/Buttons", "click CancelButton",
                "wait 1", "state " + Placeables + "p-bakery", "tap bakery(Clone)");

            Assert.Contains("Cost [TextMeshPro] \"Free\"", output.After("tree shop-deco-flowers"));
            Assert.Contains("StoreButton", output.After("tree editplaceablemenu(Clone)"));
            Assert.Contains("Label [TextMeshPro] \"Finish now 1 <sprite name=\\\"hard-currency-icon\\\">\"", output.After("tree SpendToContinuePopup(Clone)"));
            Assert.Equal("null", output.After("state " + Placeables + "well"));
            Assert.Equal(1L, output.State<long>("inventory.well.count"));
            // One premium for the rush: 25 − 1 = 24. A start of 25 is what the shed test's nine
            // also bears out (25 − 9 = 16).
            Assert.Equal(24L, output.State<long>("currencies.premium.balance"));

            // The bakery as printed right after the confirm.
            Dictionary<string, object> bakery = output.State<Dictionary<string, object>>(Placeables + "p-bakery", true);
            Assert.Equal(37L, Data.Opt<long>(bakery, "anchorcellindex", -1L));
            Assert.Equal(1L, Data.Opt<long>(bakery, "orientation", -1L));
            // The town hall's spot is taken, so only cancel is offered there.
            Assert.DoesNotContain("ConfirmButton", output.After("tree editplaceablemenu(Clone)/Buttons"));
            Assert.Contains("CancelButton", output.After("tree editplaceablemenu(Clone)/Buttons"));
            // The last printing, after the cancel, matches the one after the confirm: the
            // cancelled move changed nothing.
            Assert.Equal(bakery, output.State<Dictionary<string, object>>(Placeables + "p-bakery"));
            // Compares the screen point of the hold before the cancelled drag with that of the tap
            // after it: the bakery is drawn where it stood.
            Regex point = new Regex(@" at (\(\d+, \d+\))");
            Assert.Equal(point.Match(output.After("hold bakery(Clone) 2")).Groups[1].Value, point.Match(output.After("tap bakery(Clone)")).Groups[1].Value);
        }

        // J2: a new well constructs over its five seconds; meanwhile the instant-complete widget shows; once built, a tap
        // reveals it (it idles, and its construction experience is granted; the present and the scaffold are gone) and the
        // next tap works: on the sign of the east land, unlocked. A new farm placed there constructs too, and is rushed.
        [Fact]
        public void J2_ANewBuildingConstructsOverTime_ThenATapRevealsIt()
        {
            // "sleep 6" outlasts the well's five seconds of construction with a second to spare.
            PlayerOutput output = Play(
                "click ShopButton", "click shop-well", "wait 1", "drag well(Clone) build-spot", "wait 1",
                "tree InstantCompleteTimerWidget(Clone)", "state " + Placeables + "well.buildingstate",
                "sleep 6", "wait 1", "state " + Placeables + "well.buildingstate",
                "tap Placeables/well(Clone)", "wait 3", "state " + Placeables + "well.buildingstate", "state account.xp",
                "tree Placeables/well(Clone)", "tap RegionSign(Clone)", "click RegionUnlockUI(Clone)/UnlockButton", "wait 5",
                "click ShopButton", "click shop-farm", "wait 1", "tap farm(Clone)", "wait 1", "tree InstantCompleteTimerWidget(Clone)",
                "click InstantCompleteButton", "wait 1", "click HCSpendConfirmationTooltip(Clone)/confirmButton", "wait 1",
                "state " + Placeables + "farm.buildingstate", "state currencies.premium.balance");

            Assert.Contains("itemLabel [TextMeshPro] \"Under construction\"", output.After("tree InstantCompleteTimerWidget(Clone)"));
            Assert.Equal("Constructing", output.State<string>(Placeables + "well.buildingstate", true));
            // Three reads: during the build, after the sleep, and after the revealing tap.
            Assert.Equal(new[] { "Constructing", "Constructed", "Idling" }, output.States<string>(Placeables + "well.buildingstate"));
            // The five experience the construction grants.
            Assert.Equal(5L, output.State<long>("account.xp"));
            Assert.DoesNotContain("BuildingConstruct", output.After("tree Placeables/well(Clone)"));
            // The well's widget, read while it built: under a minute left, so one premium, as in
            // J33.
            Assert.Contains("rushCostLabel [TextMeshPro] \"1 <sprite name=\\\"hard-currency-icon\\\">\"", output.After("tree InstantCompleteTimerWidget(Clone)", true));
            Assert.Equal("Constructed", output.State<string>(Placeables + "farm.buildingstate"));
            // The farm's rush costs one premium: 25 − 1.
            Assert.Equal(24L, output.State<long>("currencies.premium.balance"));
        }

        // J2: the broken shed is under repair for an hour; a tap shows its repair timer, rushed for its premium cost. The
        // repaired shed replaces it, and a tap reveals it. A tap on the dirty hut gives the cleaning sponge: wiped over one
        // muck chunk it stays dirty, over the second it is clean.
        [Fact]
        public void J2_ABrokenBuildingIsRepairedThenRevealed_ADirtyOneIsCleaned()
        {
            PlayerOutput output = Play(
                "tap shed(Clone)", "wait 1", "tree InstantCompleteTimerWidget(Clone)", "click InstantCompleteButton", "wait 1",
                "click HCSpendConfirmationTooltip(Clone)/confirmButton", "wait 1",
                "state currencies.premium.balance", "state " + Placeables + "p-shed-broken", "state " + Placeables + "shed.buildingstate",
                "tap shed(Clone)", "wait 2", "state " + Placeables + "shed.buildingstate",
                "tap hut(Clone)", "wait 1", "drag BuildingSwipeMenu(Clone)/Container/Sponge hut(Clone)/Muck/Chunk1", "wait 1",
                "state " + Placeables + "p-hut.buildingstate",
                "drag BuildingSwipeMenu(Clone)/Container/Sponge hut(Clone)/Muck/Chunk2", "wait 1",
                "state " + Placeables + "p-hut.buildingstate", "tree BuildingSwipeMenu(Clone)");

            // 59 minutes and more left: nine premium.
            Assert.Contains("itemLabel [TextMeshPro] \"Under repair\"", output.After("tree InstantCompleteTimerWidget(Clone)"));
            // 25 less the nine for the repair.
            Assert.Equal(16L, output.State<long>("currencies.premium.balance"));
            // The broken shed's entry is removed; the repaired one lives under "shed".
            Assert.Equal("null", output.After("state " + Placeables + "p-shed-broken"));
            Assert.Equal(new[] { "Repaired", "Idling" }, output.States<string>(Placeables + "shed.buildingstate"));
            // One chunk wiped leaves the hut Dirty; the second makes it idle.
            Assert.Equal(new[] { "Dirty", "Idling" }, output.States<string>(Placeables + "p-hut.buildingstate"));
            Assert.DoesNotContain("Sponge", output.After("tree BuildingSwipeMenu(Clone)"));
        }

        // J3: a tap on the rock shows its debris menu; using the axe clears the rock, and its loot (coins and experience)
        // flies to the inventory. Cleared debris leaves the scene. A tap clears a bush, and the spawner's bush (its time to
        // live made a minute here) is counted as collected when cleared.
        [Fact]
        public void J3_ClearDebris_ItsLootReachesTheInventory()
        {
            // Changed before Play, so the game starts with it. At a minute, the spawned bush
            // outlives the test's waits; in J4 a bush is already gone by the second read.
            Change("config0.json", config =>
            {
                Data.Set(config, "placeablespawners.spawner-bushes.itemttlmin", "60s");
                Data.Set(config, "placeablespawners.spawner-bushes.itemttlmax", "60s");
            });
            PlayerOutput output = Play(
                "drag Placeables/pond(Clone) Placeables/feedingstation(Clone)", "wait 1", "tap debris-rock(Clone)", "wait 1",
                "tree debrisbuildingmenu(Clone)", "click ClearerItem", "wait 10",
                "state inventory.axe", "state " + Placeables + "p-debris-rock", "state currencies.soft.balance", "state account.xp",
                "tree Placeables", "sleep 3", "wait 1", "tap debris-bush(Clone)", "wait 3", "tap debris-bush(Clone)", "wait 3",
                "state placeablespawners.bushes.totalitemscollected", "tree");

            Assert.Contains("CountLabel [TextMeshPro] \"1\"", output.After("tree debrisbuildingmenu(Clone)"));
            // The only axe is used up: its inventory entry goes away rather than dropping to a
            // zero count.
            Assert.Equal("null", output.After("state inventory.axe"));
            Assert.Equal("null", output.After("state " + Placeables + "p-debris-rock"));
            // The rock's coins land between 5 and 10 on top of the 500 start, so only a range is
            // pinned.
            Assert.InRange(output.State<long>("currencies.soft.balance"), 505L, 510L);
            Assert.Equal(2L, output.State<long>("account.xp"));
            Assert.DoesNotContain("debris-rock(Clone)", output.After("tree Placeables"));
            // Two bushes are cleared but only one is counted: only the spawner's bush adds to the
            // total.
            Assert.Equal(1L, output.State<long>("placeablespawners.bushes.totalitemscollected"));
            // No "debris-" anywhere in the scene: every piece of debris cleared has left it.
            Assert.DoesNotContain("debris-", output.After("tree"));
        }

        // J4: the bush spawner puts a bush (with its loot) near its marker after its spawn delay, and takes it away when its
        // time to live is up.
        [Fact]
        public void J4_ASpawnerSpawnsAtItsMarker_AndTheSpawnExpires()
        {
            // The first read comes some five seconds in, after the spawn delay; the second comes
            // about six seconds later, after the time to live.
            PlayerOutput output = Play(
                "sleep 4", "wait 1", "state " + Placeables + "debris-bush", "state placeablespawners.bushes.spawnitems", "tree Placeables",
                "sleep 6", "wait 1", "state " + Placeables + "debris-bush", "state placeablespawners.bushes.spawnitems");

            Dictionary<string, object> bush = output.State<Dictionary<string, object>>(Placeables + "debris-bush", true);
            // The spawned bush carries its loot, the rock's loot table.
            Assert.Equal("lt-debris-rock", Data.Opt<string>(bush, "instancedata.debrisclearloot", null));
            Dictionary<string, object> items = output.State<Dictionary<string, object>>("placeablespawners.bushes.spawnitems", true);
            // Exactly one spawn item ties marker spawn-1 to the bush.
            Assert.Single(items.Values, item => Data.Opt<string>(item, "markerid", null) == "spawn-1" && Data.Opt<string>(item, "placeableid", null) == "debris-bush");
            Assert.Contains("debris-bush(Clone) [Placeable, BoxCollider, DebrisBuilding]", output.After("tree Placeables"));

            Assert.Equal("null", output.After("state " + Placeables + "debris-bush", true));
            items = output.State<Dictionary<string, object>>("placeablespawners.bushes.spawnitems");
            // Entries may remain after expiry, but none may still name a placeable.
            Assert.DoesNotContain(items.Values, item => Data.Opt<string>(item, "placeableid", null) != null);
        }

        // J33: rushing the well's construction spends its computed premium cost (after the spend confirmation) and
        // completes it; rushing the tower (a day to build) costs more than the player has: the missing-currency popup
        // shows and nothing is spent.
        [Fact]
        public void J33_RushWithPremium_SpendsTheCost_OrShowsTheMissingCurrencyPopup()
        {
            PlayerOutput output = Play(
                "click ShopButton", "click shop-well", "wait 1", "drag well(Clone) build-spot", "wait 1",
                "click InstantCompleteButton", "wait 1", "click HCSpendConfirmationTooltip(Clone)/confirmButton", "wait 1",
                "state currencies.premium.balance", "state " + Placeables + "well.buildingstate",
                "click ShopButton", "click shop-tower", "wait 1", "drag tower(Clone) build-spot-2", "wait 1",
                "click InstantCompleteButton", "wait 1",
                "tree GenericPopup(Clone)", "state currencies.premium.balance", "state " + Placeables + "tower.buildingstate");

            // Under a minute left: the rush curve's first entry, one premium.
            Assert.Equal(24L, output.State<long>("currencies.premium.balance", true));
            Assert.Equal("Constructed", output.State<string>(Placeables + "well.buildingstate"));
            string popup = output.After("tree GenericPopup(Clone)");
            Assert.Contains("Title [TextMeshPro] \"Not enough gems\"", popup);
            // The amount missing is not pinned, only that it is a positive whole number.
            Assert.Matches("Body \\[TextMeshPro\\] \"You need [1-9][0-9]* more gems.\"", popup);
            // The failed rush spent nothing: still 24 from the well's rush.
            Assert.Equal(24L, output.State<long>("currencies.premium.balance"));
            // The tower keeps constructing.
            Assert.Equal("Constructing", output.State<string>(Placeables + "tower.buildingstate"));
        }
    }
}
