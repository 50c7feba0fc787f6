/*
 * Drives the PlayerModel singleton over curves in config0. Currency changes are written into the
 * game state and raise CurrencyChangedEvent, XP raises the level along accountxpcurve, the level
 * selects the soft currency cap, and storage capacities start at the first tier of
 * storageupgradecurve. Instance is shared across tests, so each test calls Init on its new game
 * and unsubscribes its handlers at the end.
 */
using System.Collections.Generic;
using gs.data;
using Kitty.DataModel;
using Xunit;

namespace Kitty.Tests.DataModel
{
    [Collection("Engine")]
    public class PlayerModelTests
    {
        private static Dictionary<string, object> Config()
        {
            return Data.Obj(
                "accountxpcurve", Data.Obj("l1", 0L, "l2", 100L, "l3", 250L),
                "softcurrencycapcurve", Data.Obj("l1", 1000L, "l3", 5000L),
                "storageupgradecurve", Data.Obj(
                    "goods", Data.Arr(Data.Obj("tier", 1L, "capacity", 50L), Data.Obj("tier", 2L, "capacity", 80L)),
                    "build-mat", Data.Arr(Data.Obj("tier", 1L, "capacity", 25L))));
        }

        [Fact]
        public void Currencies_AreSpentOnlyFromAnAmpleBalance_AndSoftCurrencyCanBeCapped()
        {
            using (OfflineGame game = new OfflineGame(Config()))
            {
                PlayerModel player = PlayerModel.Instance;
                player.Init();
                List<CurrencyDeltaContext> changes = new List<CurrencyDeltaContext>();
                player.CurrencyChangedEvent += changes.Add;

                // The balance lands under currencies.soft.balance, and the returned context
                // carries the signed change.
                CurrencyDeltaContext added = player.CurrencyAdd("soft", 300, "soft");
                Assert.Equal(300L, Data.Get<long>(game.State, "currencies.soft.balance"));
                Assert.Equal(300L, added.DeltaValue);
                // Consuming more than the balance returns null and changes nothing; a smaller
                // amount is taken and gives a negative delta.
                Assert.Null(player.CurrencyConsume("soft", 500));
                Assert.Equal(300, player.CurrencyBalance("soft"));
                Assert.Equal(-200L, player.CurrencyConsume("soft", 200).DeltaValue);
                Assert.Equal(100, player.CurrencyBalance("soft"));

                // At level 1 the cap comes from softcurrencycapcurve's l1 entry.
                Assert.Equal(1000, player.CoinCapacity);
                // The trailing true asks for capping: soft stops at 1000, while premium has no cap
                // and takes the full 5000.
                player.CurrencyAdd("soft", 5000, "soft", true);
                Assert.Equal(1000, player.CurrencyBalance("soft"));
                player.CurrencyAdd("premium", 5000, "premium", true);
                Assert.Equal(5000, player.CurrencyBalance("premium"));

                // wheat is not one of the game's currencies, so the add returns null.
                Assert.Null(player.CurrencyAdd("wheat", 1, "soft"));
                // Four events: the 300 and 5000 soft adds, the 200 consume and the premium add;
                // the refused consume and the wheat add raise none.
                Assert.Equal(4, changes.Count);
                player.CurrencyChangedEvent -= changes.Add;
            }
        }

        [Fact]
        public void Xp_RaisesTheLevelAlongTheCurve_AndTheLevelRaisesTheSoftCurrencyCap()
        {
            using (OfflineGame game = new OfflineGame(Config()))
            {
                PlayerModel player = PlayerModel.Instance;
                player.Init();
                List<XpDeltaContext> xpChanges = new List<XpDeltaContext>();
                List<int> caps = new List<int>();
                player.XpChangedEvent += xpChanges.Add;
                player.SoftCurrencyCapacityChangedEvent += caps.Add;

                Assert.Equal(1, player.Level);
                // 120 XP passes l2's 100 but not l3's 250, so the level goes from 1 to 2 and the
                // context reports one level gained.
                XpDeltaContext context = player.AddXp(120);
                Assert.Equal(2, player.Level);
                Assert.Equal(1L, context.DeltaLevel);
                // Another 130 makes 250, exactly l3's threshold, which is enough for level 3.
                player.AddXp(130);

                Assert.Equal(3, player.Level);
                Assert.Equal(250, player.Xp);
                Assert.Equal(3L, Data.Get<long>(game.State, "account.level"));
                // The cap curve lists only l1 and l3, and the single cap event raised carries l3's
                // 5000.
                Assert.Equal(new[] { 5000 }, caps);
                Assert.Equal(2, xpChanges.Count);
                // MaxLevel is the highest level in accountxpcurve.
                Assert.Equal(3, player.MaxLevel);

                player.XpChangedEvent -= xpChanges.Add;
                player.SoftCurrencyCapacityChangedEvent -= caps.Add;
            }
        }

        [Fact]
        public void StorageCapacities_StartAtTheFirstTier_AndFollowUpgrades()
        {
            using (OfflineGame game = new OfflineGame(Config()))
            {
                PlayerModel player = PlayerModel.Instance;
                player.Init();
                List<int> goodsCapacities = new List<int>();
                player.GoodsStorageCapacityChangedEvent += goodsCapacities.Add;

                // A new player starts at tier 1 of each storage curve: 50 for goods and 25 for
                // build-mat.
                Assert.Equal(50, player.GoodsStorageCapacity);
                Assert.Equal(25, player.BuildingMaterialsStorageCapacity);
                Assert.True(player.IsInstall);

                // An AttributeVo with only GoodsStorageCapacity set updates just that value,
                // writes it under account.attributes and fires one goods event, leaving building
                // materials at 25.
                player.UpdateAttributeValues(new PlayerModel.AttributeVo { GoodsStorageCapacity = 80 });
                Assert.Equal(80, player.GoodsStorageCapacity);
                Assert.Equal(80L, Data.Get<long>(game.State, "account.attributes.goodsstoragecapacity"));
                Assert.Equal(new[] { 80 }, goodsCapacities);
                Assert.Equal(25, player.BuildingMaterialsStorageCapacity);
                player.GoodsStorageCapacityChangedEvent -= goodsCapacities.Add;
            }
        }
    }
}
