/*
 * An ActionCountOrder tagged OrderType.Fishing that counts progress under the action path
 * "num-fish-caught".
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Kitty.Orders.Types
{
    [OrderType(OrderType.Fishing)]
    public sealed class FishingOrder : ActionCountOrder
    {
        public override string ActionPath
        {
            get { return "num-fish-caught"; }
        }

        public FishingOrder(IDictionary<string, object> data) 
            : base(data)
        {
        }

        /// <summary>
        /// Creates an order with no rewards, zero anchor and seen count, and default time limit and
        /// start time.
        /// </summary>
        public FishingOrder(long count) 
            : this(null, count, 0, 0, new TimeSpan(), new DateTime())
        {
        }

        public FishingOrder(OrderRewards rewards, long count, long anchor, long seenCount = 0, TimeSpan timeLimit = new TimeSpan(), DateTime startedTime = new DateTime()) 
            : base(rewards, count, anchor, seenCount, timeLimit, startedTime)
        {
        }
    }
}
