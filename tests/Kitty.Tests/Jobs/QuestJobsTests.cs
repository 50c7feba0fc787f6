using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Quest jobs played as a person plays them: the player program (stubs/Player, built next to the tests)
    // starts the game from the project's Resources on a new data folder and runs taps, clicks, drags and waits; the results
    // are read from its "state" and "tree" output.
    [Collection("Engine")]
    public class QuestJobsTests : PlayerJobs
    {
        // Bread baked at the bakery and rushed (the player starts with one): the first story sub quest wants two.
        private static readonly string[] BakeBread =
        {
            "tap bakery(Clone)", "click GoodsGrid/goods-bread", "click RushButton",
            "tap bakery(Clone)", "tap bakery(Clone)", "tap bakery(Clone)", "wait 2",
        };

        // The sub quest turned in from the quest log: its chip opens its details, whose button completes it; the baker's
        // dialog that its completion shows is clicked through.
        private static readonly string[] TurnInBreadQuest =
        {
            "click q-bake-bread", "click QuestDetailsView(Clone)/completeButton", "wait 3",
            "click CharacterDialog(Clone)", "wait 1", "click CharacterDialog(Clone)", "wait 1",
        };

        // J18: the epic quest and its chain (bake bread, then grow wheat) are in the quest log from the start; baked bread
        // makes the first sub quest ready, its details show the requirement met, and turning it in takes the two breads,
        // grants its coins and experience and, once the baker's dialog is clicked through, unlocks the next sub quest of the
        // chain.
        [Fact]
        public void J18_StoryQuests_ProgressFromBaking_TurnInGrantsRewards_AndUnlocksTheNext()
        {
            // All three command lists run in one player process, in order. Commands printed twice
            // (state quests, state account.xp) are told apart by first: true, which reads the
            // earlier print.
            PlayerOutput output = Play(Commands(
                new[] { "state quests", "tree QuestLogView(Clone)" }, BakeBread,
                new[] { "state quests.q-bake-bread.state", "state account.xp", "click q-bake-bread", "tree QuestDetailsView(Clone)",
                    "click QuestDetailsView(Clone)/completeButton", "wait 3",
                    "click CharacterDialog(Clone)", "wait 1", "click CharacterDialog(Clone)", "wait 1",
                    "state quests", "state inventory.goods-bread.count", "state currencies.soft.balance", "state account.xp",
                    "tree Chains" }));

            // Read before any baking: the epic and the bake-bread quest share state 2, and the
            // wheat quest is still 0, not yet unlocked.
            Dictionary<string, object> before = output.State<Dictionary<string, object>>("quests", first: true);
            Assert.Equal(2L, Data.Opt<long>(before, "epic-town.state", -1L));
            Assert.Equal(2L, Data.Opt<long>(before, "q-bake-bread.state", -1L));
            Assert.Equal(0L, Data.Opt<long>(before, "q-farm-wheat.state", -1L));
            string log = output.After("tree QuestLogView(Clone)");
            Assert.Contains("EpicQuest [", log);
            // None of the chain's two sub quests is finished yet.
            Assert.Contains("progressText [TextMeshPro] \"0 of 2\"", log);
            Assert.Contains("q-bake-bread [QuestLogSubQuestView]", log);
            Assert.Contains("q-farm-wheat [QuestLogSubQuestView]", log);

            // Two breads (the one the player starts with plus the one baked) move the quest from 2
            // to 3.
            Assert.Equal(3L, output.State<long>("quests.q-bake-bread.state"));
            Assert.Contains("\"Turn in 2 bread 2/2\"", output.After("tree QuestDetailsView(Clone)"));
            Assert.Contains("badgeText [TextMeshPro] \"50\"", output.After("tree QuestDetailsView(Clone)"));

            // Without first: true this is the quests state printed after the turn-in and the
            // dialog.
            Dictionary<string, object> after = output.State<Dictionary<string, object>>("quests");
            Assert.Equal(5L, Data.Opt<long>(after, "q-bake-bread.state", -1L));
            // The wheat quest now holds state 2, the value the bake-bread quest had while open, so
            // the chain has moved on.
            Assert.Equal(2L, Data.Opt<long>(after, "q-farm-wheat.state", -1L));
            // The turn-in takes both breads: 1 + 1 - 2 = 0.
            Assert.Equal(0L, output.State<long>("inventory.goods-bread.count"));
            Assert.Equal(550L, output.State<long>("currencies.soft.balance"));
            // The turn-in grants 10 experience over the xp read before it.
            Assert.Equal(output.State<long>("account.xp", first: true) + 10, output.State<long>("account.xp"));
            string chains = output.After("tree Chains");
            // A finished sub quest is dropped from the chain's list.
            Assert.DoesNotContain("q-bake-bread [", chains);
            Assert.Contains("q-farm-wheat [QuestLogSubQuestView]", chains);
        }

        // J38: the next sub quest's "inprogress" phase runs its command chain (quest-data), the farm's tutorial: two narrator
        // speech bubbles, each dismissed by a tap, then a bouncing arrow over the farm, in that order; tapping the farm
        // takes the arrow away.
        [Fact]
        public void J38_AQuestPhase_RunsItsCommandChain_InOrder()
        {
            // The bread quest has to be turned in before the wheat quest's inprogress phase runs.
            PlayerOutput output = Play(Commands(BakeBread, TurnInBreadQuest, new[]
            {
                "tree OverlayContainer", "click NarrativeSpeechBubble(Clone)/TapToDismiss", "wait 1",
                "tree UI Root/Camera/OverlayContainer", "click TapToDismiss", "wait 1",
                "tree Camera/OverlayContainer", "tap farm(Clone)", "wait 1", "tree UI Root/Camera",
            }));

            // Each snapshot uses a different path to the overlay because output is looked up by
            // the command's text. Three equal "tree" commands could not be told apart by After.
            string first = output.After("tree OverlayContainer");
            Assert.Contains("BodyText [TextMeshPro] \"The bakery needs more wheat!\"", first);
            Assert.DoesNotContain("UIBouncingArrow", first);
            string second = output.After("tree UI Root/Camera/OverlayContainer");
            Assert.Contains("BodyText [TextMeshPro] \"Tap the farm and plant wheat on its plots.\"", second);
            Assert.DoesNotContain("UIBouncingArrow", second);
            string third = output.After("tree Camera/OverlayContainer");
            Assert.DoesNotContain("NarrativeSpeechBubble", third);
            Assert.Contains("UIBouncingArrow(Clone) [UIBouncingArrow]", third);
            // Tapping the farm ends the chain, so the arrow is gone from the whole camera tree.
            Assert.DoesNotContain("UIBouncingArrow", output.After("tree UI Root/Camera"));
        }

        // J17: the quests achievement (a platform one too, reported while the game services are signed out) is ready once
        // a quest is completed; the town hall lists it first with its progress, and its claim button grants the tier's
        // reward and hides the tier, and the board goes on to the next tier.
        [Fact]
        public void J17_Achievements_ProgressFromQuests_TheCompletedTiersRewardIsCollected()
        {
            // The achievement state is read first, before any quest is done.
            PlayerOutput output = Play(Commands(new[] { "state quests.ach-quests-1.state" }, BakeBread, TurnInBreadQuest, new[]
            {
                "click NarrativeSpeechBubble(Clone)/TapToDismiss", "wait 1", "click TapToDismiss", "wait 1",
                "state quests.ach-quests-1", "state currencies.premium.balance",
                "tap townhall(Clone)", "wait 2", "tree Achievements",
                "click AchievementTemplate(Clone)/ClaimButton", "wait 2", "tree Achievements",
                "state quests.ach-quests-1.state", "state currencies.premium.balance", "tree townhallbuildingmenu(Clone)/Header",
            }));

            // Like the quests in J18, the achievement goes from 2 to 3 when a quest completes and
            // to 5 once claimed.
            Assert.Equal(2L, output.State<long>("quests.ach-quests-1.state", first: true));
            Assert.Equal(3L, Data.Opt<long>(output.State<Dictionary<string, object>>("quests.ach-quests-1"), "state", -1L));
            string board = output.After("tree Achievements");
            // Match returns the first title on the board, so this checks that the quests
            // achievement is listed first.
            Assert.Equal("Storyteller", Regex.Match(board, "TitleLabel \\[TextMeshPro\\] \"([^\"]*)\"").Groups[1].Value);
            Assert.Contains("MeterLabel [TextMeshPro] \"1 of 1\"", board);

            Assert.Equal(5L, output.State<long>("quests.ach-quests-1.state"));
            // The claimed tier grants 2 premium currency.
            Assert.Equal(output.State<long>("currencies.premium.balance", first: true) + 2, output.State<long>("currencies.premium.balance"));
            // Only the claimed count is pinned; the total depends on the config.
            Assert.Contains("CountLabel [TextMeshPro] \"1 of", output.After("tree townhallbuildingmenu(Clone)/Header"));
            // Once the claimed tier's star has gone out, the board shows the next tier.
            Assert.Contains("MeterLabel [TextMeshPro] \"1 of 2\"", output.All("tree Achievements")[1]);
        }

        // J19: the day's three tasks (plant, make, orders) are set from the start with the system reward and the rollover
        // timer; a train car loaded (the player has the goods it asks for), wheat planted and bread baked complete them;
        // the daily quest building collects the tasks' rewards (ten and twenty coins at level 1) and the system reward,
        // then offers planks at a discount, bought for premium currency.
        [Fact]
        public void J19_DailyQuests_TasksRewardsSystemRewardAndTheDiscountedOffer()
        {
            // Six of each good let the first train car be loaded whatever it asks for.
            Change("state0.json", state =>
            {
                foreach (string good in new[] { "goods-wheat", "goods-bread", "goods-cookie", "goods-pie", "goods-apple", "goods-milk" })
                {
                    Data.Set(state, "inventory." + good + ".count", 6L);
                }
            });
            PlayerOutput output = Play(new[]
            {
                "wait 2", "state world.dailyquest", "state currencies",
                "tap WorldTrain(Clone)/Car1", "click NewOrderSystemLoadingPanel(Clone)/loadButton", "wait 3",
                "tap farm(Clone)", "wait 1", "drag Item1 Plot1", "wait 1",
                "tap bakery(Clone)", "click GoodsGrid/goods-bread", "wait 1", "state currencies.soft.balance",
                "tap dailyquestboard(Clone)", "tap dailyquestboard(Clone)", "wait 2", "tree DailyQuestBuildingMenu(Clone)",
                "state world.dailyquest.dq_tasks", "state currencies.soft.balance", "state currencies.premium.balance",
                "tap farm(Clone)", "tap dailyquestboard(Clone)", "wait 2", "tree DailyQuestBuildingMenu(Clone)/Offer",
                "click BuyButton", "click HCSpendConfirmationTooltip(Clone)/confirmButton", "wait 3",
                "state currencies.premium.balance", "state inventory.bm-plank.count", "state world.dailyquest",
            });

            Dictionary<string, object> day = output.State<Dictionary<string, object>>("world.dailyquest", first: true);
            // Keys are sorted because the dictionary's order is not fixed.
            Assert.Equal(new[] { "daily_make", "daily_order", "daily_plant" }, Data.Get<IDictionary<string, object>>(day, "dq_tasks").Keys.OrderBy(k => k));
            Assert.False(string.IsNullOrEmpty(Data.Opt<string>(day, "timerid", null)));
            // The system reward is read from the state rather than assumed, and is checked against
            // the premium balance later.
            long systemReward = Data.Get<long>(day, "dq_rew_val");
            long premium = Data.Get<long>(output.State<Dictionary<string, object>>("currencies"), "premium.balance");

            Dictionary<string, object> tasks = output.State<Dictionary<string, object>>("world.dailyquest.dq_tasks");
            Assert.All(new[] { "daily_plant", "daily_make", "daily_order" }, task => Assert.True(Data.Opt<bool>(tasks, task + ".dqt_collected", false), task));
            // The first soft balance is printed after the tasks are done but before collecting.
            // The difference is therefore the tasks' rewards alone: 10 + 20 = 30.
            Assert.Equal(output.State<long>("currencies.soft.balance", first: true) + 30, output.State<long>("currencies.soft.balance"));
            long collected = output.State<long>("currencies.premium.balance", first: true);
            // The premium balance at the start plus the system reward is the balance after
            // collecting.
            Assert.Equal(premium + systemReward, collected);
            string menu = output.After("tree DailyQuestBuildingMenu(Clone)");
            // The Progress line must come right after the Orders row, so the match spans a
            // newline.
            Assert.Matches(new Regex("Orders \\[.*\\n\\s*Progress \\[TextMeshPro\\] \"1/1\""), menu);
            Assert.Matches("TimeRemaining \\[TextMeshPro\\] \"[0-9]+[dhm] [0-9]+[hms] left\"", menu);

            string offer = output.After("tree DailyQuestBuildingMenu(Clone)/Offer");
            Assert.Contains("Description [TextMeshPro] \"Planks, ", offer);
            Assert.Contains("FullPrice [TextMeshPro] \"3\"", offer);
            Assert.Contains("DiscountPrice [TextMeshPro] \"2\"", offer);
            Assert.Matches("TimeToNext \\[TextMeshPro\\] \"New tasks in [0-9]+[dhm] [0-9]+[hms]\"", offer);
            // The purchase costs the discount price of 2, not the full price of 3.
            Assert.Equal(collected - 2, output.State<long>("currencies.premium.balance"));
            Assert.Equal(4L, output.State<long>("inventory.bm-plank.count"));
            // Buying the offer removes its id from the day's state.
            Assert.False(output.State<Dictionary<string, object>>("world.dailyquest").ContainsKey("dq_o_id"));
        }

        // J44: the config's state fixers run at their run locations on the first start (the region migration before the
        // world's init, with the world's model; the building tracking fix after it, tracking the working train station as
        // repaired and the town's cowpasture, a shop building, as constructed) and are recorded in the world's state, where
        // the next start finds them done, the repair kept.
        [Fact]
        public void J44_StatePatrol_FixesRunOnceAtTheirRunLocations()
        {
            // Two separate starts; the second checks that the fixes are not run again.
            PlayerOutput first = Play("state world.statepatrol", "state tracking.buildings.trainstation.repaired.count",
                "state tracking.buildings.constructed.count");
            PlayerOutput second = Play("state world.statepatrol", "state tracking.buildings.trainstation.repaired.count");

            Dictionary<string, object> done = first.State<Dictionary<string, object>>("world.statepatrol");
            Assert.True(Data.Opt<bool>(done, "migrate-invalid-regions", false));
            Assert.True(Data.Opt<bool>(done, "fix-building-tracking", false));
            long repaired = first.State<long>("tracking.buildings.trainstation.repaired.count");
            Assert.True(repaired > 0);
            // Only the cowpasture is tracked as constructed.
            Assert.Equal(1L, first.State<long>("tracking.buildings.constructed.count"));

            // The second start records exactly the two fixes, and nothing new.
            Assert.Equal(2, second.State<Dictionary<string, object>>("world.statepatrol").Count);
            // The repair count is unchanged, so the building tracking fix did not run twice.
            Assert.Equal(repaired, second.State<long>("tracking.buildings.trainstation.repaired.count"));
        }

        /// <summary>
        /// Flattens the command lists in order into one run.
        /// </summary>
        private static string[] Commands(params string[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }
    }
}
