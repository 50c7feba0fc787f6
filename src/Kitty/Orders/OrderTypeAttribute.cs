using System;

namespace Kitty.Orders
{
    /// <summary>Marks an Order class as the one that holds orders of a type (see OrderFactory).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class OrderTypeAttribute : Attribute
    {
        public OrderTypeAttribute(OrderType type)
        {
            Type = type;
        }

        public OrderType Type { get; private set; }
    }
}
