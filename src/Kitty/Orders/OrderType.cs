namespace Kitty.Orders
{
    /// <summary>The order systems: goods to deliver, train crates, timed-order (MPS) crates, fish to catch, capital.</summary>
    public enum OrderType
    {
        Goods,
        Trains,
        MPS,
        Fishing,
        Capital
    }
}
