/*
 * Defines the MPS order, an action count order that measures progress by the
 * timedordercratesfilled tracker count.
 */
using System;
using System.Collections.Generic;
using Kitty.Orders;

namespace Kitty.Orders.Types {
    [OrderType(OrderType.MPS)]
    public sealed class MPSOrder : ActionCountOrder {
        public MPSOrder(IDictionary<string, object> data) : base(data) {
        }

        /// <summary>
        /// Count-only form: no rewards, anchor 0, no seen count and no time limit.
        /// </summary>
        public MPSOrder(long count) : this(null, count, 0L, 0, new TimeSpan()) {
        }

        public MPSOrder(OrderRewards rewards, long count, long anchor, long seenCount = 0L, TimeSpan timeLimit = default(TimeSpan), DateTime startedTime = default(DateTime))
            : base(rewards, count, anchor, seenCount, timeLimit, startedTime) {
        }

        public override string ActionPath { get { return "timedordercratesfilled"; } }
    }
}
