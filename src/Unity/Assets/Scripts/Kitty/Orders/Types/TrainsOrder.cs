/*
 * An ActionCountOrder tagged OrderType.Trains that counts progress under the action path
 * "untimedordercratesfilled".
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Kitty.Orders.Types
{
    [OrderType(OrderType.Trains)]
    public sealed class TrainsOrder : ActionCountOrder
    {
        public override string ActionPath
        {
            get { return "untimedordercratesfilled"; }
        }

        public TrainsOrder(IDictionary<string, object> data) 
            : base(data)
        {
        }

        /// <summary>
        /// Creates an order with no rewards, zero anchor and seen count, and default time limit and
        /// start time.
        /// </summary>
        public TrainsOrder(long count) 
            : this(null, count, 0, 0, new TimeSpan(), new DateTime())
        {
        }

        public TrainsOrder(OrderRewards rewards, long count, long anchor, long seenCount = 0, TimeSpan timeLimit = new TimeSpan(), DateTime startedTime = new DateTime()) 
            : base(rewards, count, anchor, seenCount, timeLimit, startedTime)
        {
        }
    }
}
