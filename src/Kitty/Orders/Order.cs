using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Kitty.DataModel;
using Kitty.Orders.Types;

namespace Kitty.Orders
{
    /// <summary>
    /// An order the player can fill, kept as a map: "t" its OrderType (from the class's [OrderType]), "r" its
    /// rewards, "tl" its time limit and "st" its start (ms; absent when there is none). Subclasses keep their
    /// own keys in the same map. OrderFactory rebuilds an order from its map.
    /// </summary>
    public abstract class Order : BaseModel
    {
        public const string TYPE_PATH = "t";
        public const string REWARDS_PATH = "r";
        public const string TIME_LIMIT_PATH = "tl";
        public const string STARTED_TIME_PATH = "st";

        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private OrderRewards rewards;

        /// <summary>An order read back from its map.</summary>
        protected Order(IDictionary<string, object> data)
        {
            stateData = data ?? Data.Obj();
            Data.Set(stateData, TYPE_PATH, TypeOf(GetType()).ToString());
            rewards = new OrderRewards(Data.Opt<IDictionary<string, object>>(stateData, REWARDS_PATH, null));
            rewards.ModelChanged += OnRewardsChanged;
        }

        /// <summary>A new order; a zero time limit means none, a default start means not started.</summary>
        protected Order(OrderRewards rewards, TimeSpan timeLimit, DateTime startedTime)
        {
            stateData = Data.Obj(TYPE_PATH, TypeOf(GetType()).ToString());
            if (timeLimit > TimeSpan.Zero)
            {
                Data.Set(stateData, TIME_LIMIT_PATH, (long)timeLimit.TotalMilliseconds);
            }
            if (startedTime != default(DateTime))
            {
                Data.Set(stateData, STARTED_TIME_PATH, ToMilliseconds(startedTime));
            }
            Rewards = rewards ?? new OrderRewards();
        }

        public OrderType Type
        {
            get { return TypeOf(GetType()); }
        }

        public OrderRewards Rewards
        {
            get { return rewards; }
            set
            {
                if (rewards == value)
                {
                    return;
                }
                if (rewards != null)
                {
                    rewards.ModelChanged -= OnRewardsChanged;
                }
                rewards = value ?? new OrderRewards();
                rewards.ModelChanged += OnRewardsChanged;
                OnRewardsChanged(rewards, EventArgs.Empty);
            }
        }

        /// <summary>How long the player has to fill the order; TimeSpan.Zero when there is no limit.</summary>
        public TimeSpan TimeLimit
        {
            get { return TimeSpan.FromMilliseconds(Data.Opt<long>(stateData, TIME_LIMIT_PATH, 0L)); }
        }

        /// <summary>When the order was started (UTC); default(DateTime) when it has not been.</summary>
        public DateTime StartedTime
        {
            get
            {
                long ms;
                return TryGetStateProperty(STARTED_TIME_PATH, out ms, true) ? EPOCH.AddMilliseconds(ms) : default(DateTime);
            }
            set
            {
                SetStateProperty(STARTED_TIME_PATH, ToMilliseconds(value), x => value == default(DateTime));
            }
        }

        /// <summary>The type an order class holds, from its [OrderType].</summary>
        public static OrderType TypeOf(Type orderClass)
        {
            OrderTypeAttribute attribute = (OrderTypeAttribute)Attribute.GetCustomAttribute(orderClass, typeof(OrderTypeAttribute));
            if (attribute == null)
            {
                throw new InvalidOperationException(orderClass.FullName + " has no [OrderType]");
            }
            return attribute.Type;
        }

        private void OnRewardsChanged(object sender, EventArgs e)
        {
            SetStateProperty(REWARDS_PATH, rewards.State, x => x == null || !x.Any());
        }

        private static long ToMilliseconds(DateTime time)
        {
            return (long)(time.ToUniversalTime() - EPOCH).TotalMilliseconds;
        }
    }
}
