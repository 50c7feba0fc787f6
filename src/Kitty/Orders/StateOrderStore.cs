using System;
using System.Collections.Generic;
using System.Linq;

namespace Kitty.Orders
{
    /// <summary>
    /// Orders kept in a map of the player's state, one order map per id. Orders are rebuilt by the factory on
    /// first use; a tracked order's map is the one in the state, so its changes are kept.
    /// </summary>
    public class StateOrderStore : IOrderStore
    {
        private readonly IDictionary<string, object> state;
        private readonly OrderFactory factory;
        private readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();

        public StateOrderStore(IDictionary<string, object> state, OrderFactory factory)
        {
            this.state = state ?? new Dictionary<string, object>();
            this.factory = factory ?? new OrderFactory();
        }

        public IEnumerable<string> OrderIds
        {
            get { return state.Keys.ToList(); }
        }

        public bool TryGetOrder(string orderId, out Order order)
        {
            order = null;
            if (orderId == null)
            {
                return false;
            }
            if (orders.TryGetValue(orderId, out order))
            {
                return true;
            }
            object data;
            if (!state.TryGetValue(orderId, out data))
            {
                return false;
            }
            order = factory.Create(data as IDictionary<string, object>);
            if (order == null)
            {
                return false;
            }
            orders[orderId] = order;
            return true;
        }

        public string TrackOrder(Order order)
        {
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }
            string orderId = Guid.NewGuid().ToString("N");
            state[orderId] = order.State;
            orders[orderId] = order;
            return orderId;
        }

        public bool DeleteOrder(string orderId)
        {
            if (orderId == null)
            {
                return false;
            }
            orders.Remove(orderId);
            return state.Remove(orderId);
        }
    }
}
