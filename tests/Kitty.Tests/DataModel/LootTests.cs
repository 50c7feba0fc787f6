/*
 * Exercises LootManager's two table types over goods and currency definitions. An "or" table rolls
 * one entry, picked by percentage weight among the entries the player's level allows, and an "and"
 * table grants each entry whose chance passes, following tableid entries into other tables. Random
 * is seeded so each run rolls the same sequence.
 */
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Kitty.DataModel;
using Kitty.Managers;
using Xunit;

namespace Kitty.Tests.DataModel
{
    [Collection("Engine")]
    public class LootTests
    {
        private static Dictionary<string, object> Config()
        {
            return Data.Obj(
                "items", Data.Obj("soft", Data.Obj("itemtype", "currency")),
                "goods", Data.Obj(
                    "wheat", Data.Obj("requiredaccountlevel", 1L),
                    "corn", Data.Obj("requiredaccountlevel", 1L),
                    "cake", Data.Obj("requiredaccountlevel", 5L)),
                "loottables", Data.Obj(
                    "chest", Data.Obj("type", "or", "entrymap", Data.Obj(
                        "a", Data.Obj("itemid", "wheat", "mincount", 1L, "maxcount", 1L, "percentage", 75L),
                        "b", Data.Obj("itemid", "corn", "mincount", 2L, "maxcount", 2L, "percentage", 25L),
                        "c", Data.Obj("itemid", "cake", "mincount", 1L, "maxcount", 1L, "percentage", 1000L))),
                    "bundle", Data.Obj("type", "and", "entrymap", Data.Obj(
                        "coins", Data.Obj("itemid", "soft", "mincount", 10L, "maxcount", 20L, "percentage", 100L),
                        "more", Data.Obj("tableid", "chest", "mincount", 1L, "maxcount", 1L, "percentage", 100L)))));
        }

        [Fact]
        public void AnOrTable_RollsOneEntryByWeight_AndSkipsWhatThePlayerCannotGetYet()
        {
            // state0 puts the account at level 1, so cake, which needs level 5, is never rolled
            // despite its weight of 1000.
            using (new OfflineGame(Config(), Data.Obj("account", Data.Obj("level", 1L))))
            {
                ItemManager.LoadDefs();
                // Seeding Unity's random generator keeps the 4000 rolls repeatable.
                UnityEngine.Random.InitState(42);

                int wheat = 0;
                int corn = 0;
                for (int i = 0; i < 4000; i++)
                {
                    LootModel loot = Assert.Single(LootManager.GetLoot("chest"));
                    if (loot.ItemId == "wheat")
                    {
                        Assert.Equal(1, loot.Count);
                        wheat++;
                    }
                    else
                    {
                        Assert.Equal("corn", loot.ItemId);
                        Assert.Equal(2, loot.Count);
                        corn++;
                    }
                }

                // With cake excluded the weights are 75 against 25, so wheat should come up near
                // 75% of the time; the range allows for sampling spread.
                Assert.InRange(wheat / 4000.0, 0.72, 0.78);
                Assert.Equal(4000, wheat + corn);
            }
        }

        [Fact]
        public void AnAndTable_GivesEveryEntryThatPassesItsChance_AndRollsCombineTheirItems()
        {
            using (new OfflineGame(Config(), Data.Obj("account", Data.Obj("level", 1L))))
            {
                ItemManager.LoadDefs();
                UnityEngine.Random.InitState(7);

                // Three rolls of the bundle: each gives 10 to 20 soft currency, merged into one
                // entry, plus one roll of the chest table.
                LootContainerModel loot = LootManager.GetLoot("bundle", 3);

                int coins = loot.Single(l => l.ItemId == "soft").Count;
                Assert.InRange(coins, 30, 60);
                // Each chest roll yields 1 wheat or 2 corn, so halving corn counts one per roll
                // and must total 3.
                Assert.Equal(3, loot.Where(l => l.ItemId != "soft").Sum(l => l.ItemId == "corn" ? l.Count / 2 : l.Count));
                // An unknown table id yields an empty container.
                Assert.Empty(LootManager.GetLoot("no-such-table"));
            }
        }
    }
}
