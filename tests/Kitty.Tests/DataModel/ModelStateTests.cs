/*
 * Checks that models keep their data in a state dictionary rather than in their own fields. An
 * inventory item writes its count into the game's state under its path, OrderRewards writes
 * rewards and the claimed flag into its own State and drops default values, and StateOrderStore
 * stores tracked orders so that a store built over a copy of that dictionary rebuilds them as
 * their concrete types.
 */
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Kitty.DataModel.Inventory;
using Kitty.Orders;
using Kitty.Orders.Types;
using Xunit;

namespace Kitty.Tests.DataModel
{
    [Collection("Engine")]
    public class ModelStateTests
    {
        [Fact]
        public void AnInventoryItem_KeepsItsCountInThePlayersState()
        {
            using (OfflineGame game = new OfflineGame(null))
            {
                InventoryItemModel wheat = new InventoryItemModel("inventory.wheat", "wheat");
                int changes = 0;
                wheat.ModelChanged += (sender, e) => changes++;

                Assert.False(Data.Has(game.State, "inventory.wheat"));
                // Nothing exists at the item's path until CreateStateData writes it with a count
                // of 0.
                wheat.CreateStateData();
                Assert.Equal(0L, Data.Get<long>(game.State, "inventory.wheat.count"));
                wheat.Count += 4;
                wheat.Count -= 1;

                Assert.Equal(3L, Data.Get<long>(game.State, "inventory.wheat.count"));
                // A fresh model over the same path reads the stored count; one over a path with no
                // data reads 0.
                Assert.Equal(3L, new InventoryItemModel("inventory.wheat", "wheat").Count);
                Assert.Equal(0L, new InventoryItemModel("inventory.corn", "corn").Count);
                // Three ModelChanged events are expected across CreateStateData and the two count
                // updates.
                Assert.Equal(3, changes);
            }
        }

        [Fact]
        public void OrderRewards_AreWrittenThrough_AndDefaultsAreLeftOutOfTheState()
        {
            // Runs without an OfflineGame, since OrderRewards keeps its own State dictionary.
            OrderRewards rewards = new OrderRewards();
            int changes = 0;
            rewards.ModelChanged += (sender, e) => changes++;

            rewards.Rewards.Add("soft", 50L);
            rewards.Rewards["xp"] = 10L;
            rewards.Claimed = true;

            // Rewards go under "i.<item id>" and the claimed flag under "c"; Add, the indexer and
            // Claimed each raise one change.
            Assert.Equal(50L, Data.Get<long>(rewards.State, "i.soft"));
            Assert.Equal(10L, Data.Get<long>(rewards.State, "i.xp"));
            Assert.True(Data.Get<bool>(rewards.State, "c"));
            Assert.Equal(3, changes);

            rewards.Claimed = false;
            rewards.Rewards.Remove("soft");
            rewards.Rewards.Remove("xp");

            // A false flag and removed rewards leave no keys at all, so the state is empty at
            // defaults.
            Assert.Empty(rewards.State);
            long amount;
            Assert.False(rewards.Rewards.TryGetValue("soft", out amount));
        }

        [Fact]
        public void TrackedOrders_AreKeptInTheStoresState_AndComeBackAsTheirOwnType()
        {
            Dictionary<string, object> state = Data.Obj();
            // The store works on the given dictionary, and OrderFactory turns stored data back
            // into orders.
            StateOrderStore store = new StateOrderStore(state, new OrderFactory());
            OrderRewards rewards = new OrderRewards();
            rewards.Rewards.Add("soft", 30L);
            // A Bucket given only an item id gets a count of 1, as the reloaded counts show.
            GoodsOrder goods = new GoodsOrder(rewards, new List<GoodsOrder.Bucket> { new GoodsOrder.Bucket("wheat", 3), new GoodsOrder.Bucket("corn") });

            string goodsId = store.TrackOrder(goods);
            string fishingId = store.TrackOrder(new FishingOrder(5));
            // Filling a bucket after tracking still reaches the stored data.
            goods.Buckets[0].Filled = true;

            Order order;
            // Data.Clone gives the new store its own copy, so whatever it returns has to come from
            // the stored data, not from the live objects.
            StateOrderStore reloaded = new StateOrderStore(Data.Clone(state), new OrderFactory());
            Assert.Equal(new[] { fishingId, goodsId }.OrderBy(id => id), reloaded.OrderIds.OrderBy(id => id));
            Assert.True(reloaded.TryGetOrder(goodsId, out order));
            GoodsOrder goodsBack = Assert.IsType<GoodsOrder>(order);
            Assert.Equal(OrderType.Goods, goodsBack.Type);
            Assert.Equal(new[] { "wheat", "corn" }, goodsBack.Buckets.Select(b => b.ItemId));
            Assert.Equal(new[] { 3L, 1L }, goodsBack.Buckets.Select(b => b.Count));
            Assert.True(goodsBack.Buckets[0].Filled);
            Assert.Equal(30L, goodsBack.Rewards.Rewards["soft"]);
            Assert.True(reloaded.TryGetOrder(fishingId, out order));
            Assert.Equal(5L, Assert.IsType<FishingOrder>(order).Count);

            Assert.True(reloaded.DeleteOrder(goodsId));
            Assert.False(reloaded.TryGetOrder(goodsId, out order));
            // Deleting an id already removed returns false.
            Assert.False(reloaded.DeleteOrder(goodsId));
        }
    }
}
