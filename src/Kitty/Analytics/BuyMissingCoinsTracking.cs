/*
 * Tracks buying missing coins as an item purchase with no source.
 */
namespace Kitty.Analytics
{
    /// <summary>Missing coins paid with premium currency.</summary>
    public class BuyMissingCoinsTracking : ItemBuyTracking
    {
        public BuyMissingCoinsTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category)
            : base(itemId, itemQuantity, currencyCode, amount, category, null)
        {
            // Set after the base constructor, so the action is MISSING_COINS whatever the base
            // wrote under ACTION.
            SetData(AnalyticsConsts.DataTypes.ACTION, AnalyticsConsts.Actions.MISSING_COINS);
        }
    }
}
