namespace Kitty.Orders
{
    /// <summary>
    /// Base class for a request made to a single order system
    /// </summary>
    public abstract class SystemRequest
    {
        /// <summary>
        /// Each subclass reports the order type its request is meant for.
        /// </summary>
        public abstract OrderType Type { get; }

        protected SystemRequest()
        {
        }
    }
}
