namespace Kitty.Analytics
{
    /// <summary>A shop item (a building or decoration) bought with a currency when it is placed (GAME_ITEMBUY).</summary>
    public class PurchaseShopItemTracking : ItemBuyTracking
    {
        public PurchaseShopItemTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category)
            : base(itemId, itemQuantity, currencyCode, amount, category, null)
        {
        }
    }
}
