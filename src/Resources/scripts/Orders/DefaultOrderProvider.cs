/*
 * Picks one order for a request by trying its systems in weighted random order and returning the
 * first one that can be built. The nested Def reads config once, in the constructor, and supplies
 * fallbacks for session info, goods limits and the time each action takes. Goods requests go to
 * GoodsOrderSolver, which may return nothing. Train, fishing and timed orders depend only on their
 * building being present and available. One Random instance serves the selection, the solver and
 * the action-count rolls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Types;
using gs.data;
using Kitty.Managers;
using Kitty.Orders.Prediction;
using Kitty.Orders.Types;

namespace Kitty.Orders
{
    public class DefaultOrderProvider : IOrderProvider
    {
        private const string CONFIG_PATH = "orders";

        private readonly Def def;
        private readonly Random rng = new Random();

        public DefaultOrderProvider()
        {
            // The section is looked up with a null default, so a missing section yields a Def
            // whose properties all keep their default values.
            def = new Def(KittyDataManager.Config.Opt(CONFIG_PATH, (IDictionary<string, object>) null));
        }
        #region Implementation of IOrderProvider

        /// <summary>
        /// Create an order from the given request.
        /// </summary>
        public Order CreateOrder(OrderRequest request)
        {
            // The request's own session info takes priority; the configured default is null when
            // the config had no orders section.
            SessionInfo sessionInfo = request.SessionInfo ?? def.DefaultSessionInfo;
            var systems = request.Systems.ToList();
            while (systems.Any())
            {
                // Each pass draws one system weighted by its value and removes it, so a system
                // that fails is never retried and there is at most one attempt per system.
                var system = systems.WeightedRandom(x => (double) x.Value, rng);
                systems.Remove(system);
                SystemRequest systemRequest = system.Key;
                switch (systemRequest.Type)
                {
                    case OrderType.Goods:
                        GoodsRequest goodsRequest = (GoodsRequest) systemRequest;
                        // Zero marks an unset goods limit and -1 an unset fallback limit; the
                        // defaults are written back into the request object itself.
                        if (goodsRequest.MaxGoodCount == 0) goodsRequest.MaxGoodCount = def.DefaultMaxGoodCount;
                        if (goodsRequest.MaxFallbackCount == -1) goodsRequest.MaxFallbackCount = def.DefaultMaxFallbackCount;
                        GoodsOrder goodsOrder = new GoodsOrderSolver(rng).GenerateOrder(request, goodsRequest, sessionInfo);
                        // A null from the solver moves on to the next drawn system instead of
                        // ending the search.
                        if (goodsOrder != null) return goodsOrder;
                        break;
                    case OrderType.Trains:
                        // A building-based order is offered only when its building exists and is
                        // Available.
                        if (BuildingManager.TrainStationBuilding != null && BuildingManager.TrainStationBuilding.Available)
                            return new TrainsOrder(GetActionCount(request.IdealTimeRange, def.MillisecondsPerTrain));
                        break;
                    case OrderType.Fishing:
                        if (BuildingManager.FishingBuilding != null && BuildingManager.FishingBuilding.Available)
                            return new FishingOrder(GetActionCount(request.IdealTimeRange, def.MillisecondsPerFish));
                        break;
                    case OrderType.MPS:
                        if (BuildingManager.TimedOrdersBuilding != null && BuildingManager.TimedOrdersBuilding.Available)
                            return new MPSOrder(GetActionCount(request.IdealTimeRange, def.MillisecondsPerMPS));
                        break;
                    default:
                        // An order type with no case here aborts the whole request rather than
                        // being skipped.
                        throw new NotSupportedException();
                }
            }

            return null;
        }

        /// <summary>
        /// Turns the ideal time range into a random whole number of actions, each taking
        /// msPerAction milliseconds; integer division truncates both bounds.
        /// </summary>
        private long GetActionCount(Range<TimeSpan> idealTimeRange, long msPerAction)
        {
            long min = (long) idealTimeRange.Min.TotalMilliseconds/msPerAction;
            long max = (long) idealTimeRange.Max.TotalMilliseconds/msPerAction;
            double diceRoll = rng.NextDouble();
            // For 10 to 20 minutes at 60000 ms per action, min is 10 and max 20; a roll of 0.55
            // gives 5.5, truncated to 5, so 15 actions, always below max when max exceeds min.
            double count = diceRoll*(max - min);
            return (long) count + min;
        }

        #endregion

        /// <summary>
        /// Typed values parsed from the orders config, each set only in the constructor.
        /// </summary>
        private class Def
        {
            private const string DEFAULT_MAX_GOOD_COUNT_PATH = "mg";
            private const string DEFAULT_MAX_FALLBACK_COUNT_PATH = "mfb";
            private const string DEFAULT_SESSION_INTERVAL_PATH = "si";
            private const string DEFAULT_SESSION_DURATION_PATH = "sd";
            private const string DEFAULT_SESSIONS_PER_DAY_PATH = "spd";
            private const string MILLISECONDS_PER_TRAIN_PATH = "mt";
            private const string MILLISECONDS_PER_FISH_PATH = "mf";
            private const string MILLISECONDS_PER_MPS_PATH = "mm";

            public Def(IDictionary<string, object> config)
            {
                if (config != null)
                {
                    DefaultMaxGoodCount = config.Opt(DEFAULT_MAX_GOOD_COUNT_PATH, 0L);
                    DefaultMaxFallbackCount = config.Opt(DEFAULT_MAX_FALLBACK_COUNT_PATH, 0);
                    DefaultSessionInfo = new SessionInfo
                    {
                        SessionInterval = TimeUtils.FormattedTimeToMilliseconds(config.Opt(DEFAULT_SESSION_INTERVAL_PATH, (string)null), true),
                        SessionDuration = TimeUtils.FormattedTimeToMilliseconds(config.Opt(DEFAULT_SESSION_DURATION_PATH, (string)null), true),
                        SessionsPerDay = config.Opt(DEFAULT_SESSIONS_PER_DAY_PATH, 0L)
                    };
                    // Per-action durations are read as formatted time strings and converted to
                    // milliseconds.
                    MillisecondsPerTrain = TimeUtils.FormattedTimeToMilliseconds(config.Opt(MILLISECONDS_PER_TRAIN_PATH, (string)null), true);
                    MillisecondsPerMPS = TimeUtils.FormattedTimeToMilliseconds(config.Opt(MILLISECONDS_PER_MPS_PATH, (string)null), true);
                    MillisecondsPerFish = TimeUtils.FormattedTimeToMilliseconds(config.Opt(MILLISECONDS_PER_FISH_PATH, (string)null), true);
                }
            }

            public long DefaultMaxGoodCount { get; private set; }
            public int DefaultMaxFallbackCount { get; private set; }
            public SessionInfo DefaultSessionInfo { get; private set; }
            public long MillisecondsPerTrain { get; private set; }
            public long MillisecondsPerFish { get; private set; }
            public long MillisecondsPerMPS { get; private set; }
        }
    }
}
