/*
 * Base of the GAME_ITEMBUY purchase events: it sets the action to PURCHASE (subclasses may
 * overwrite it) and adds the optional source after the transaction data.
 */
namespace Kitty.Analytics
{
    /// <summary>Something bought with a currency (GAME_ITEMBUY).</summary>
    public class ItemBuyTracking : AnalyticsTracking
    {
        public ItemBuyTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category, string src = null)
            : base(AnalyticsConsts.Hooks.GAME_ITEMBUY)
        {
            AddTransactionData(itemId, itemQuantity, currencyCode, amount, category, AnalyticsConsts.Actions.PURCHASE);
            SetData(AnalyticsConsts.DataTypes.SRC, src);
        }
    }
}
