using System.Collections.Generic;

namespace Kitty.Orders
{
    /// <summary>Orders kept by id.</summary>
    public interface IOrderStore
    {
        IEnumerable<string> OrderIds { get; }

        bool TryGetOrder(string orderId, out Order order);

        /// <summary>Keeps the order and returns its new id.</summary>
        string TrackOrder(Order order);

        /// <summary>Forgets the order; false when there was none with that id.</summary>
        bool DeleteOrder(string orderId);
    }
}
