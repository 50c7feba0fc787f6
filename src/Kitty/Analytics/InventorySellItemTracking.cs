/*
 * Reports items sold as a GAME_ITEMSELL event; AddTransactionData fills in the item, quantity,
 * currency code, amount received, category and action.
 */
namespace Kitty.Analytics
{
    /// <summary>Items sold for currency (GAME_ITEMSELL).</summary>
    public class InventorySellItemTracking : AnalyticsTracking
    {
        public InventorySellItemTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category, string action)
            : base(AnalyticsConsts.Hooks.GAME_ITEMSELL)
        {
            AddTransactionData(itemId, itemQuantity, currencyCode, amount, category, action);
        }
    }
}
