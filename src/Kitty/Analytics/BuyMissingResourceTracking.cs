/*
 * Tracks buying a missing resource as an item purchase with a source and action given by the
 * caller.
 */
namespace Kitty.Analytics
{
    /// <summary>A missing resource bought with currency.</summary>
    public class BuyMissingResourceTracking : ItemBuyTracking
    {
        public BuyMissingResourceTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category, string src, string action)
            : base(itemId, itemQuantity, currencyCode, amount, category, src)
        {
            // Overwrites any action the base wrote; a null action removes the key.
            SetData(AnalyticsConsts.DataTypes.ACTION, action);
        }
    }
}
