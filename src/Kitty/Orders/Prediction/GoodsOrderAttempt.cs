using Kitty.Orders.Types;

namespace Kitty.Orders.Prediction
{
    /// <summary>The outcome of trying to make a goods order: the best order found and the time it takes (ms).</summary>
    public class GoodsOrderAttempt
    {
        public GoodsOrderAttempt(bool success, GoodsOrder bestOrder, long time)
        {
            Success = success;
            BestOrder = bestOrder;
            Time = time;
        }

        /// <summary>Whether BestOrder fits the requested time range.</summary>
        public bool Success { get; private set; }

        public GoodsOrder BestOrder { get; private set; }

        public long Time { get; private set; }
    }
}
