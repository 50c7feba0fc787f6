namespace Kitty.Analytics
{
    /// <summary>Items sold for currency (GAME_ITEMSELL).</summary>
    public class InventorySellItemTracking : AnalyticsTracking
    {
        public InventorySellItemTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category, string action)
            : base(AnalyticsConsts.Hooks.GAME_ITEMSELL)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
            SetData(AnalyticsConsts.DataTypes.ITEM_QUANTITY, itemQuantity);
            SetData(AnalyticsConsts.DataTypes.CURRENCY_CD, currencyCode);
            SetData(AnalyticsConsts.DataTypes.CURRENCY_AMOUNT, amount);
            SetData(AnalyticsConsts.DataTypes.CATEGORY, category);
            SetData(AnalyticsConsts.DataTypes.ACTION, action);
        }
    }
}
