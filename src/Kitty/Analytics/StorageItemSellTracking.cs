/*
 * Reports an item sold from storage by passing its quantity, currency code and amount to the
 * inventory sell event under the fixed labels Storage and Sell.
 */
namespace Kitty.Analytics
{
    public class StorageItemSellTracking : InventorySellItemTracking
    {
        public StorageItemSellTracking(
            string itemId,
            int itemQuantity,
            string currencyCode,
            int amount )
            : base(itemId,
            itemQuantity,
            currencyCode,
            amount,
            "Storage",
            "Sell")
        {
        }
        
    }
}
