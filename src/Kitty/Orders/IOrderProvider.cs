namespace Kitty.Orders
{
    /// <summary>Makes a new order for a request (KittyServices.Orders).</summary>
    public interface IOrderProvider
    {
        Order CreateOrder(OrderRequest request);
    }
}
