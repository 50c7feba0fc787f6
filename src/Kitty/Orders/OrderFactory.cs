using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using gs.data;
using gs.log;

namespace Kitty.Orders
{
    /// <summary>
    /// Rebuilds orders from their maps: the map's "t" names the OrderType, and the Order class marked with that
    /// [OrderType] is made with its (IDictionary&lt;string, object&gt;) constructor.
    /// </summary>
    public class OrderFactory
    {
        private static readonly Logger logger = gs.LoggerFactory.GetLogger<OrderFactory>();

        private static Dictionary<OrderType, ConstructorInfo> constructors;

        /// <summary>The order for the map, or null when its type is missing or unknown.</summary>
        public Order Create(IDictionary<string, object> data)
        {
            string typeName = Data.Opt<string>(data, Order.TYPE_PATH, null);
            OrderType type;
            if (typeName == null || !Enum.TryParse(typeName, false, out type))
            {
                logger.Error("Order data has no valid type: {0}", typeName);
                return null;
            }
            ConstructorInfo constructor;
            if (!Constructors.TryGetValue(type, out constructor))
            {
                logger.Error("No order class for type {0}", type);
                return null;
            }
            return (Order)constructor.Invoke(new object[] { data });
        }

        private static Dictionary<OrderType, ConstructorInfo> Constructors
        {
            get
            {
                if (constructors == null)
                {
                    Type[] parameters = new Type[] { typeof(IDictionary<string, object>) };
                    constructors = typeof(Order).Assembly.GetTypes()
                        .Where(t => typeof(Order).IsAssignableFrom(t) && !t.IsAbstract)
                        .Select(t => new { Type = t, Attribute = (OrderTypeAttribute)Attribute.GetCustomAttribute(t, typeof(OrderTypeAttribute)) })
                        .Where(x => x.Attribute != null && x.Type.GetConstructor(parameters) != null)
                        .ToDictionary(x => x.Attribute.Type, x => x.Type.GetConstructor(parameters));
                }
                return constructors;
            }
        }
    }
}
