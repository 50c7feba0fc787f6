using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // The order jobs as a player does them: the player program started on the project's data (in a copy whose
    // starting state the test sets), player commands (tap, click, wait), and the results read from the player's state
    // (state) and the views (tree) it printed.
    [Collection("Engine")]
    public class OrderJobsTests : PlayerJobs
    {
        /// <summary>
        /// State paths, each read with "state" commands.
        /// </summary>
        private const string TIMED_ORDER = "world.timedorder";
        private const string CARS = "world.trains.train_1.traincars";
        private const string TRAIN_STATE = "world.trains.train_1.trainstate";

        protected override string FirstWait { get { return "wait 3"; } }

        /// <summary>
        /// Some commands find nothing to click: a LevelUpPopup that did not appear, or a third car
        /// on a two-car train. They must be allowed to fail without ending the job.
        /// </summary>
        protected override bool CommandsMayFail { get { return true; } }

        [Fact]
        public void J12_ATimedOrderIsStarted_ItsCratesFilled_ItsLockboxesRevealed_AndItsCooldownRushed()
        {
            // The player (online, so that friends can be asked for help) has the goods the board's crates may ask for.
            Change("state0.json", state => Goods(state, "goods-wheat", 15, "goods-bread", 9, "goods-milk", 9));
            // The first reading shows the order before it is started.
            List<string> commands = new List<string> { "state " + TIMED_ORDER, "tap orderboard(Clone)", "tree TimedOrdersWorldUI(Clone)",
                "click TimedOrdersWorldUI(Clone)/StartButton", "state " + TIMED_ORDER + ".timedorderstate", "wait 2",
                // Friends are asked for help on the first crate; a tap on the second crate brings its panel back.
                "click NewOrderSystemLoadingPanel(Clone)/helpButton", "wait 2", "state " + TIMED_ORDER + ".ordersets.order_set_1.cargos",
                "tap orderboard(Clone)/Orders/Order1/Crate2/WorldTimedOrderCrate(Clone)", "wait 2" };
            // Three order sets of three crates: each crate's panel opens in turn and the player loads it; a filled set's
            // lockbox is revealed and collected, and its crates fly off by balloon.
            for (int orderSet = 1; orderSet <= 3; orderSet++)
            {
                for (int crate = 1; crate <= 3; crate++)
                {
                    // Each crate's panel opens after the previous crate is loaded, so one load
                    // button serves all three crates of a set.
                    commands.AddRange(new[] { "click NewOrderSystemLoadingPanel(Clone)/loadButton", "wait 2" });
                }
                // The wait lets the filled set's crates fly off before the next set.
                commands.AddRange(new[] { "tree LockboxRevealUI(Clone)", "click LockboxRevealUI(Clone)/CloseButton", "wait 5" });
            }
            // The order cools down; its cooldown is rushed for premium currency from the board's menu, still open.
            commands.AddRange(new[] { "state " + TIMED_ORDER + ".timedorderstate", "state account.xp", "state currencies",
                "click TimedOrdersWorldUI(Clone)/RushButton", "click HCSpendConfirmationTooltip(Clone)/confirmButton",
                "state " + TIMED_ORDER + ".timedorderstate", "state currencies.premium.balance" });
            PlayerOutput output;
            // Asking friends for help needs an online player, so a local game server runs for the
            // whole play. It stops when the using block ends.
            using (GameServer.Server server = new GameServer.Server(FreePort(), null))
            {
                server.Start();
                output = Play(new[] { "--server", server.Url }, commands.ToArray());
            }

            IDictionary<string, object> before = output.State<IDictionary<string, object>>(TIMED_ORDER);
            // State 0 before the Start click. The -1 default makes a missing key fail the check.
            Assert.Equal(0L, Data.Opt<long>(before, "timedorderstate", -1L));
            Assert.Equal(3, Data.Get<IDictionary<string, object>>(before, "ordersets").Count);
            Assert.Contains("StartButton", output.After("tree TimedOrdersWorldUI(Clone)"));
            // Readings after Start, after the sets are filled, and after the rush: 1, 2, 1.
            Assert.Equal(new long[] { 1, 2, 1 }, output.States<long>(TIMED_ORDER + ".timedorderstate"));
            // Exactly one cargo of the first set was asked for help.
            Assert.Single(output.State<IDictionary<string, object>>(TIMED_ORDER + ".ordersets.order_set_1.cargos").Values,
                cargo => Data.Opt<bool>(cargo, "helprequested", false));
            // Three sets, three revealed lockboxes.
            Assert.Equal(3, output.All("tree LockboxRevealUI(Clone)").Count(tree => tree.Contains("CloseButton")));
            Assert.Contains("TitleLabel [TextMeshPro] \"Wooden Chest\"", output.After("tree LockboxRevealUI(Clone)"));
            IDictionary<string, object> currencies = output.State<IDictionary<string, object>>("currencies");
            Assert.True(output.State<long>("account.xp") > 0);
            Assert.True(Data.Get<long>(currencies, "soft.balance") > 500);
            // The reading after the rush is lower than the one taken before it.
            Assert.True(output.State<long>("currencies.premium.balance") < Data.Get<long>(currencies, "premium.balance"));
        }

        [Fact]
        public void J13_ATrainsCarsAreFilled_AnOrderTrashedAndRefreshed_AndTheTrainLeavesAndComesBack()
        {
            // The player has the goods the cars may ask for, and a fill token (the game's fill tokens are on).
            Change("state0.json", state => Goods(state, "goods-wheat", 6, "goods-bread", 6, "goods-cookie", 6, "goods-pie", 6, "goods-apple", 6, "goods-milk", 6, "token-fill", 1));
            // Fill tokens work only while this global is on.
            Change("config0.json", config => Data.Set(config, "globals.ft-system-enabled.value", true));
            List<string> commands = new List<string> { "state " + CARS, "tap WorldTrain(Clone)/Car1", "tree NewOrderSystemLoadingPanel(Clone)",
                "click NewOrderSystemLoadingPanel(Clone)/trashButton", "state " + CARS,
                "click NewOrderSystemLoadingPanel(Clone)/refreshButton", "state " + CARS, "state account.xp" };
            // Every car is loaded in turn (a train has two or three; the first with the fill token), once the rewards of the
            // one before have flown to the HUD; a level reached on the way is acknowledged.
            for (int car = 1; car <= 3; car++)
            {
                // Only the first car uses the token, so exactly one token is needed.
                string fill = car == 1 ? "fillTokenButton" : "loadButton";
                commands.AddRange(new[] { "tap WorldTrain(Clone)/Car" + car, "click NewOrderSystemLoadingPanel(Clone)/" + fill, "wait 3",
                    "click LevelUpPopup(Clone)/DoneButton" });
            }
            // The full train leaves and comes back with a reward in each car; collecting them all sends it off, and a
            // train with new orders comes in.
            commands.AddRange(new[] { "state " + CARS, "state account.xp", "wait 10", "state " + TRAIN_STATE, "state " + CARS, "state inventory" });
            for (int car = 1; car <= 3; car++)
            {
                commands.AddRange(new[] { "tap WorldTrain(Clone)/Car" + car, "wait 3", "click LevelUpPopup(Clone)/DoneButton" });
            }
            commands.AddRange(new[] { "state inventory", "wait 10", "state " + TRAIN_STATE, "state " + CARS });
            PlayerOutput output = Play(commands.ToArray());

            // Readings in order: 0 at start, 1 after trash, 2 after refresh, 3 after loading, 4
            // back from the trip, 5 for the new train.
            List<IDictionary<string, object>> cars = output.States<IDictionary<string, object>>(CARS);
            string first = Cars(cars[0])[0];
            Assert.Contains("trashButton", output.After("tree NewOrderSystemLoadingPanel(Clone)"));
            // Trashing puts the first car on a cooldown timer, and refreshing clears it.
            Assert.NotNull(Data.Opt<string>(cars[1], first + ".cooldowntimerid", null));
            Assert.Null(Data.Opt<string>(cars[2], first + ".cooldowntimerid", null));
            Assert.All(Cars(cars[3]), car => Assert.True(Data.Opt<bool>(cars[3], car + ".filled", false)));
            // The last XP reading is compared with the first, taken before any car was loaded.
            Assert.True(output.State<long>("account.xp") > output.State<long>("account.xp", true));
            // The first inventory reading, after loading, holds no fill token: the token was
            // spent.
            Assert.Equal(0L, Data.Opt<long>(output.State<IDictionary<string, object>>("inventory", true), "token-fill.count", 0L));

            // 1 while the train is away, 0 once the new train has come in.
            Assert.Equal(new long[] { 1, 0 }, output.States<long>(TRAIN_STATE));
            string reward = Data.Get<string>(cars[4], Cars(cars[4])[0] + ".rewardid");
            // The returned first car's reward is counted in the inventory after collection,
            // compared with the reading taken before.
            Assert.True(Data.Opt<long>(output.State<IDictionary<string, object>>("inventory"), reward + ".count", 0L)
                > Data.Opt<long>(output.State<IDictionary<string, object>>("inventory", true), reward + ".count", 0L));
            Assert.All(Cars(cars[5]), car => Assert.False(Data.Opt<bool>(cars[5], car + ".filled", true)));
            // The new train's first car has a different key from the old train's.
            Assert.DoesNotContain(first, Cars(cars[5]));
        }

        [Fact]
        public void J14_GeneratedOrders_AskOnlyForGoodsThePlayerCanMake()
        {
            // A new player's town makes wheat (which costs coins to plant), what is baked from it, and apples.
            // The train's orders, and twenty more: the player refreshes the first car's order again and again.
            List<string> commands = new List<string> { "state " + CARS, "tap WorldTrain(Clone)/Car1" };
            // The initial reading and 20 refreshes give 21 readings.
            for (int i = 0; i < 20; i++)
            {
                commands.AddRange(new[] { "click NewOrderSystemLoadingPanel(Clone)/refreshButton", "state " + CARS });
            }
            PlayerOutput output = Play(commands.ToArray());

            HashSet<string> makeable = MakeableGoods(JSON.Parse(File.ReadAllText(Path.Combine(resources, "Data", "config0.json"))),
                JSON.Parse(File.ReadAllText(Path.Combine(resources, "Data", "state0.json"))));

            List<string> asked = output.States<IDictionary<string, object>>(CARS)
                .SelectMany(cars => cars.Values.Select(car => Data.Get<string>(car, "requiredgood"))).ToList();
            Assert.Equal(21, output.States<IDictionary<string, object>>(CARS).Count);
            Assert.All(asked, good => Assert.Contains(good, makeable));
            // More than three different goods must be asked for. On failure the message lists
            // every good asked for.
            Assert.True(asked.Distinct().Count() > 3, string.Join(", ", asked));
            // Every order must have been created: no creation error may appear in the output.
            Assert.DoesNotContain("Could not create GoodsOrder", output.Text);
        }

        /// <summary>
        /// The goods a player can make, from the data: goods of a building group the town has a building of, at or
        /// below the player's level, whose ingredient goods the player can make too.
        /// </summary>
        private static HashSet<string> MakeableGoods(object config, object state)
        {
            // A state with no level counts as level 1.
            long level = Data.Opt<long>(state, "account.level", 1L);
            HashSet<string> groups = new HashSet<string>(Data.Get<IDictionary<string, object>>(state, "world.sectors.main.grids.main.placeables")
                .Values.Select(p => Data.Opt<string>(config, "buildings." + Data.Get<string>(p, "buildingdefid") + ".groupid", null)));
            IDictionary<string, object> goods = Data.Get<IDictionary<string, object>>(config, "goods");
            HashSet<string> makeable = new HashSet<string>();
            // Passes repeat until one adds nothing, because a good can be listed before its
            // ingredients. For example, bread listed before wheat is added only on the pass after
            // wheat.
            bool grew = true;
            while (grew)
            {
                grew = false;
                // The list is a snapshot of the goods not yet makeable when the pass starts.
                foreach (KeyValuePair<string, object> good in goods.Where(g => !makeable.Contains(g.Key)).ToList())
                {
                    bool producer = groups.Contains(Data.Opt<string>(good.Value, "requiredbuildinggroup", null))
                        && Data.Opt<long>(good.Value, "requiredaccountlevel", 1L) <= level;
                    // Recipe slots 1 to 4. An ingredient that is not a good does not count against
                    // the recipe.
                    IEnumerable<string> ingredients = Enumerable.Range(1, 4).Select(i => Data.Opt<string>(good.Value, "recipeitem" + i, null))
                        .Where(id => id != null && goods.ContainsKey(id));
                    if (producer && ingredients.All(makeable.Contains))
                    {
                        // Add returns true only for a new good, which starts another pass.
                        grew |= makeable.Add(good.Key);
                    }
                }
            }
            return makeable;
        }

        private static void Goods(IDictionary<string, object> state, params object[] counts)
        {
            // Arguments come in pairs of good id and count. An odd-length list throws at counts[i
            // + 1].
            for (int i = 0; i < counts.Length; i += 2)
            {
                // Stored as a long, the type the inventory counts are read back as.
                Data.Set(state, "inventory." + counts[i] + ".count", Convert.ToInt64(counts[i + 1]));
            }
        }

        /// <summary>The cars' keys in the train's order.</summary>
        private static List<string> Cars(IDictionary<string, object> cars)
        {
            // A missing displayIndex counts as 0. OrderBy is stable, so equal indexes keep the
            // dictionary's order.
            return cars.OrderBy(car => Data.Opt<long>(car.Value, "displayIndex", 0L)).Select(car => car.Key).ToList();
        }
    }
}
