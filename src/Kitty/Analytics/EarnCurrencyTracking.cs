/*
 * Builds a TRANSACTION analytics event for currency the player earned; AddTransactionData fills in
 * the item, quantity, currency, amount, category and action.
 */
namespace Kitty.Analytics
{
    /// <summary>Currency earned (TRANSACTION).</summary>
    public class EarnCurrencyTracking : AnalyticsTracking
    {
        public EarnCurrencyTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category, string action)
            : base(AnalyticsConsts.Hooks.TRANSACTION)
        {
            AddTransactionData(itemId, itemQuantity, currencyCode, amount, category, action);
        }
    }
}
