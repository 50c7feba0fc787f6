/*
 * Reports premium currency spent to rush a wait as a GAME_ITEMBUY event whose action is HURRY.
 */
namespace Kitty.Analytics
{
    /// <summary>A wait rushed with premium currency.</summary>
    public class ItemHurryTracking : ItemBuyTracking
    {
        public ItemHurryTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category, string src)
            : base(itemId, itemQuantity, currencyCode, amount, category, src)
        {
            // Runs after the base constructor, so it overwrites the PURCHASE action stored under
            // the same key.
            SetData(AnalyticsConsts.DataTypes.ACTION, AnalyticsConsts.Actions.HURRY);
        }
    }
}
