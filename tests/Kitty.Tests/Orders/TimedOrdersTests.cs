using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using gs.data;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Tests.DataModel;
using Kitty.Timing;
using UnityEngine.StandIn;
using Xunit;

namespace Kitty.Tests.Orders
{
    /// <summary>
    /// The tests change static host state (ResourcesRoot, WorldTimerManager.Provider, the manager
    /// singleton); tests in one xUnit collection do not run in parallel, so they cannot disturb
    /// each other.
    /// </summary>
    [Collection("Engine")]
    public class TimedOrdersTests : IDisposable
    {
        // Two order sets at level 1; bread has no weight, so every set asks for wheat, milk and egg.
        private const string DEFS = @"{""type"": ""Kitty.DataModel.TimedOrdersDefs"", ""fields"": {
            ""ItemIds"": [""wheat"", ""milk"", ""egg"", ""bread""],
            ""LevelEntryDefs"": [
                {""Level"": 1, ""MinCoinReward"": 10, ""MaxCoinReward"": 20, ""MinXPReward"": 1, ""MaxXPReward"": 2,
                 ""RewardId"": ""lockbox_1"", ""RewardCount"": 1,
                 ""ItemWeightIndices"": [0, 1, 2, 3], ""ItemWeights"": [5, 1, 1, 0],
                 ""MinItemIndices"": [0], ""MinItems"": [2], ""MaxItemIndices"": [0], ""MaxItems"": [4]},
                {""Level"": 1, ""MinCoinReward"": 30, ""MaxCoinReward"": 30, ""MinXPReward"": 3, ""MaxXPReward"": 3,
                 ""RewardId"": ""lockbox_2"", ""RewardCount"": 2,
                 ""ItemWeightIndices"": [0, 1, 2, 3], ""ItemWeights"": [1, 1, 1, 0],
                 ""MinItemIndices"": [], ""MinItems"": [], ""MaxItemIndices"": [], ""MaxItems"": []}]}}";

        private readonly string resources;
        private readonly string oldResources;
        private readonly OfflineGame game;
        /// <summary>
        /// This is the timer storage that the provider reads through its first delegate.
        /// </summary>
        private readonly Dictionary<string, object> timers = Data.Obj();
        /// <summary>
        /// This is the test clock in milliseconds, read by the provider through its second
        /// delegate; the tests advance it and then call Update so that due timers fire.
        /// </summary>
        private long now = 1000000L;
        private readonly LocalStateTimerProvider timerProvider;

        public TimedOrdersTests()
        {
            game = new OfflineGame(Data.Obj());
            resources = Path.Combine(Path.GetTempPath(), "kitty-timedorders-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(resources, "Data"));
            // The defs asset goes under the new root at RESOURCE_PATH, so the manager loads these
            // two level-1 sets rather than the project's own defs.
            File.WriteAllText(Path.Combine(resources, TimedOrdersDefs.RESOURCE_PATH + ".asset"), DEFS);
            oldResources = Host.ResourcesRoot;
            Host.ResourcesRoot = resources;
            timerProvider = new LocalStateTimerProvider(() => timers, () => now);
            WorldTimerManager.Provider = timerProvider;
        }

        public void Dispose()
        {
            // The manager singleton lives on across tests, so its view is unloaded before the
            // timer provider and resources root are put back.
            TimedOrdersManager.Instance.UnloadView();
            WorldTimerManager.Provider = null;
            Host.ResourcesRoot = oldResources;
            Directory.Delete(resources, true);
            game.Dispose();
        }

        private static void FillOrderSet(TimedOrdersOrderSetModel orderSet)
        {
            foreach (var cargo in orderSet.CargoModels)
            {
                cargo.Filled = true;
            }
            // Every cargo is marked filled first, then the manager is told that the set is filled.
            TimedOrdersManager.Instance.OrderSetFilled(orderSet);
        }

        [Fact]
        public void ATimedOrder_SpawnsItsSetsFromTheCurve_OpensThemInTurn_AndCoolsDownWhenFilled()
        {
            TimedOrdersManager manager = TimedOrdersManager.Instance;
            int modified = 0;
            Action onModified = () => modified++;
            manager.TimedOrdersModifiedEvent += onModified;
            try
            {
                TimedOrdersModel model = manager.CreateTimedOrdersModel(true, true);

                Assert.Same(model, manager.TimedOrdersModel);
                Assert.Equal(TimedOrdersModel.TimedOrderStates.READY, model.TimedOrderState);
                // The sets come out in the order in which the defs list them.
                Assert.Equal(new[] { "lockbox_1", "lockbox_2" }, model.OrderSetModels.Select(x => x.RewardId));
                foreach (var orderSet in model.OrderSetModels)
                {
                    // The goods are sorted so that the check ignores their order; bread never
                    // appears because its weight is 0.
                    Assert.Equal(new[] { "egg", "milk", "wheat" }, orderSet.CargoModels.Select(x => x.RequiredGoodId).OrderBy(x => x));
                    Assert.Equal(TimedOrdersOrderSetModel.States.WaitingToLoad, orderSet.OrderSetState);
                }
                var firstSet = model.OrderSetModels[0];
                var wheat = firstSet.CargoModels.First(x => x.RequiredGoodId == "wheat");
                // Wheat is index 0, so MinItems 2 and MaxItems 4 bound its count; the second set
                // has no such bounds.
                Assert.InRange(wheat.RequiredGoodCount, 2, 4);
                Assert.All(firstSet.CargoModels, x => Assert.InRange(x.CoinReward, 10, 20));
                Assert.All(model.OrderSetModels[1].CargoModels, x => Assert.Equal(30, x.CoinReward));

                // Starting the order creates its timer and opens only the first set; the second
                // stays WaitingToLoad until the first set is filled.
                manager.StartTimedOrder();
                Assert.Equal(TimedOrdersModel.TimedOrderStates.ACTIVE, model.TimedOrderState);
                Assert.NotNull(timerProvider.Get(model.TimerId));
                Assert.Equal(TimedOrdersOrderSetModel.States.Loading, firstSet.OrderSetState);

                FillOrderSet(firstSet);
                Assert.Equal(TimedOrdersOrderSetModel.States.Filled, firstSet.OrderSetState);
                Assert.Equal(TimedOrdersOrderSetModel.States.Loading, model.OrderSetModels[1].OrderSetState);

                FillOrderSet(model.OrderSetModels[1]);
                Assert.True(model.Filled);
                manager.CompleteTimedOrder();
                Assert.Equal(TimedOrdersModel.TimedOrderStates.COOLDOWN, model.TimedOrderState);

                // The cooldown ends when its time has passed: a new timed order is ready.
                now += 3600 * 1000L;
                // 3600 * 1000 ms is one hour; Update fires the cooldown timer, and the manager
                // replaces the model with a fresh READY one.
                timerProvider.Update();
                Assert.NotSame(model, manager.TimedOrdersModel);
                Assert.Equal(TimedOrdersModel.TimedOrderStates.READY, manager.TimedOrdersModel.TimedOrderState);
                Assert.False(manager.TimedOrdersModel.Filled);
                // The event fired five times over the whole run, so any change in when the manager
                // raises it changes this count.
                Assert.Equal(5, modified);
            }
            finally
            {
                // The handler is removed in finally because the singleton outlives the test and
                // would otherwise keep counting in later tests.
                manager.TimedOrdersModifiedEvent -= onModified;
            }
        }

        [Fact]
        public void AnActiveTimedOrder_ExpiresWhenItsTimeRunsOut()
        {
            TimedOrdersManager manager = TimedOrdersManager.Instance;
            int expired = 0;
            Action onExpired = () => expired++;
            manager.TimedOrdersExpiredEvent += onExpired;
            try
            {
                TimedOrdersModel model = manager.CreateTimedOrdersModel(true, true);
                manager.StartTimedOrder();

                // Eight hours is 28,800,000 ms. With the order started at now = 1,000,000, the
                // clock stands at 29,799,999 here and the order is still ACTIVE; the next 1 ms
                // brings it to 29,800,000, where it expires.
                now += 8 * 3600 * 1000L - 1;
                timerProvider.Update();
                Assert.Equal(TimedOrdersModel.TimedOrderStates.ACTIVE, model.TimedOrderState);

                now += 1;
                timerProvider.Update();
                Assert.Equal(1, expired);
                Assert.Equal(TimedOrdersModel.TimedOrderStates.COOLDOWN, model.TimedOrderState);
                // An expired order goes to COOLDOWN unfilled, and the expired event fires once.
                Assert.False(model.Filled);
            }
            finally
            {
                manager.TimedOrdersExpiredEvent -= onExpired;
            }
        }
    }
}
