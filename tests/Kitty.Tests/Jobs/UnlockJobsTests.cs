using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using gs.data;
using Xunit;

namespace Kitty.Tests.Jobs
{
    // Lockboxes, the prize wheel and land unlocks played as a person plays them: the player program
    // (stubs/Player, built next to the tests) starts the game from the project's Resources on a new data folder and takes
    // taps, clicks and waits on its input; the results are read from its "state" and "tree" output.
    [Collection("Engine")]
    public class UnlockJobsTests : PlayerJobs
    {
        /// <summary>
        /// Ends with a dot: the placeable's key names (claimed, resetts, spins) are appended to it.
        /// </summary>
        private const string Spinner = "world.sectors.main.grids.main.placeables.p-spinner.";

        // J21: the local chest's timed reward is ready at the start, so a chest stands in the world; the first chest of
        // the day opens for free and its loot flies out as doobers to the purse or the storage. The timed reward comes
        // back at once (no trigger delay), with a new chest: that one costs 5 gems, asked first, and opens when accepted;
        // the next one is rejected: it goes away and the timed reward waits for its cooldown.
        [Fact]
        public void J21_Lockboxes_SpawnOpenForFreeOrForGems_OrAreRejected()
        {
            // One process for the whole job: the chest's state carries from each step to the next.
            using (PlayerProcess player = new PlayerProcess(resources, data))
            {
                Assert.Contains("treasurechest(Clone) [Placeable, BoxCollider, LockboxBuilding]", player.Run("tree WorldContainer"));
                string reward = "timedrewards.entries." + player.State<string>("worldlockbox.ltrid");
                Assert.Equal("RewardReady", player.State<string>(reward + ".s"));
                // Loot sums coins and planks, so the checks below pass whichever of the two the
                // chest gives.
                long loot = Loot(player);

                player.Run("tap treasurechest(Clone)");
                // The doobers are still in flight after 1.5 s. The 4 s wait lets them land before
                // the balances are read.
                player.Run("wait 1.5");
                Assert.Contains("Doober [Doober", player.Run("tree UI Root"));
                player.Run("wait 4");
                // The free chest leaves the gems at 25. The paid one takes 5 (25 - 5 = 20), and
                // the rejected one takes none.
                Assert.Equal(25L, player.State<long>("currencies.premium.balance"));
                Assert.True(Loot(player) > loot, "the free chest's loot reached neither the purse nor the storage");
                loot = Loot(player);

                player.Run("tap treasurechest(Clone)");
                Assert.Contains("Body [TextMeshPro] \"Open this chest for 5 gems?\"", player.Run("tree GenericPopup(Clone)"));
                player.Run("click GenericPopup(Clone)/Button1");
                player.Run("wait 5");
                Assert.Equal(20L, player.State<long>("currencies.premium.balance"));
                Assert.True(Loot(player) > loot, "the paid chest's loot did not arrive");

                player.Run("tap treasurechest(Clone)");
                // Button2 rejects the chest: no gems are spent, and the timed reward goes back to
                // pending.
                player.Run("click GenericPopup(Clone)/Button2");
                player.Run("wait 2");
                Assert.Equal(20L, player.State<long>("currencies.premium.balance"));
                Assert.Equal("RewardPending", player.State<string>(reward + ".s"));
                Assert.DoesNotContain("treasurechest(Clone)", player.Run("tree WorldContainer"));
                player.AssertNoExceptions();
            }
        }

        // J20: each spin of the pier's wheel costs what the spin cost curve says (1 + 0.5 per spin made: 1, 1, 2, 2, 3, 3
        // gems), lands on a slice not yet won and gives its loot; the first spin sets the wheel's reset a day later (its
        // reset interval). With every slice won, a tap offers a reset for 5 gems; after it the spins cost 1 again.
        [Fact]
        public void J20_Spinner_SpinsAtTheCurveCost_GrantsSlices_AndResetsForGems()
        {
            using (PlayerProcess player = new PlayerProcess(resources, data))
            {
                long soft = player.State<long>("currencies.soft.balance");
                long premium = player.State<long>("currencies.premium.balance");
                // Read just before the first spin. The reset must land one day (86,400,000 ms)
                // after it, within a minute either way.
                long firstSpin = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                int[] costs = { 1, 1, 2, 2, 3, 3 };
                for (int spin = 0; spin < costs.Length; spin++)
                {
                    player.Run("tap spinner-pier(Clone)");
                    player.Run("wait 4");
                    // The costs sum to 1 + 1 + 2 + 2 + 3 + 3 = 12 gems over the six spins.
                    premium -= costs[spin];
                    Assert.Equal(premium, player.State<long>("currencies.premium.balance"));
                    // Each spin adds a slice not yet claimed, so the distinct count grows by one
                    // per spin.
                    Assert.Equal(spin + 1, player.State<IList<object>>(Spinner + "claimed").Distinct().Count());
                }
                Assert.InRange(player.State<long>(Spinner + "resetts") - firstSpin, 86400000L - 60000L, 86400000L + 60000L);
                Assert.True(player.State<long>("currencies.soft.balance") >= soft + 20, "the coin slices gave no coins");
                Assert.True(player.State<long>("account.xp") >= 2, "the XP slice gave no XP");

                player.Run("tap spinner-pier(Clone)");
                Assert.Contains("\"Every prize has been won. Reset the wheel for 5 gems?\"", player.Run("tree GenericPopup(Clone)"));
                player.Run("click GenericPopup(Clone)/Button1");
                // The reset costs 5, and the first spin after it costs 1 again, so the balance
                // ends 6 below the end of the loop.
                Assert.Equal(premium - 5, player.State<long>("currencies.premium.balance"));
                // The state prints "null" for a missing key: the reset clears the claimed list.
                Assert.Equal("null", player.Run("state " + Spinner + "claimed"));

                player.Run("tap spinner-pier(Clone)");
                player.Run("wait 4");
                Assert.Equal(premium - 6, player.State<long>("currencies.premium.balance"));
                Assert.Equal(1L, player.State<long>(Spinner + "spins"));
                player.AssertNoExceptions();
            }
        }

        // J22: the sign stands on the locked east land; a tap on it passes the level (1) and dependency (the start land)
        // checks and opens the unlock menu with its 100 coin price; unlocking pays it, opens the land (its fog lifts) and
        // gives its 10 XP. The sign moves on to the next land, which needs level 5: a tap on that land is refused with the
        // code's message, and it stays locked.
        [Fact]
        public void J22_RegionUnlock_ChecksLevelAndDependency_PaysAndOpens_OrRefuses()
        {
            using (PlayerProcess player = new PlayerProcess(resources, data))
            {
                // Two fogs mean two locked lands: east and the one after it. Unlocking east leaves
                // one.
                Assert.Equal(2, Count(player.Run("tree Grids/main"), "FogOfWar(Clone) [LockedStateObject"));

                player.Run("tap RegionSign(Clone)");
                Assert.Contains("AmountLabel [TextMeshPro] \"100\"", player.Run("tree RegionUnlockUI(Clone)"));
                player.Run("click RegionUnlockUI(Clone)/UnlockButton");
                player.Run("wait 5");
                Assert.True(player.State<bool>("world.unlockedregions.east"));
                // 400 after paying the 100 coin price.
                Assert.Equal(400L, player.State<long>("currencies.soft.balance"));
                Assert.Equal(10L, player.State<long>("account.xp"));
                Assert.Equal(1, Count(player.Run("tree Grids/main"), "FogOfWar(Clone) [LockedStateObject"));

                player.Run("tap FogOfWar(Clone)/TouchArea");
                Assert.Contains("textLabel [TextMeshPro] \"Reach level 5 to unlock this land\"", player.Run("tree invalidActionManager/instancesParent"));
                // The refused tap opens no unlock menu, so reading its tree returns an error.
                Assert.StartsWith("error", player.Run("tree RegionUnlockUI(Clone)"));
                player.Run("wait 2");
                Assert.Equal("null", player.Run("state world.unlockedregions.east2"));
                Assert.Equal(400L, player.State<long>("currencies.soft.balance"));
                player.AssertNoExceptions();
            }
        }

        // What a lockbox can give (lt-lockbox-wood): coins or planks.
        private static long Loot(PlayerProcess player)
        {
            string planks = player.Run("state inventory.bm-plank.count");
            // A missing plank entry prints "null" and counts as 0.
            return player.State<long>("currencies.soft.balance") + (planks == "null" ? 0L : long.Parse(planks));
        }

        private static int Count(string text, string part)
        {
            // Counts the lines of a tree output that contain the part, one object per line.
            return text.Split('\n').Count(line => line.Contains(part));
        }
    }
}
