namespace Kitty.Analytics
{
    /// <summary>Something bought with a currency (GAME_ITEMBUY).</summary>
    public class ItemBuyTracking : AnalyticsTracking
    {
        public ItemBuyTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category, string src = null)
            : base(AnalyticsConsts.Hooks.GAME_ITEMBUY)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
            SetData(AnalyticsConsts.DataTypes.ITEM_QUANTITY, itemQuantity);
            SetData(AnalyticsConsts.DataTypes.CURRENCY_CD, currencyCode);
            SetData(AnalyticsConsts.DataTypes.CURRENCY_AMOUNT, amount);
            SetData(AnalyticsConsts.DataTypes.CATEGORY, category);
            SetData(AnalyticsConsts.DataTypes.ACTION, AnalyticsConsts.Actions.PURCHASE);
            SetData(AnalyticsConsts.DataTypes.SRC, src);
        }
    }
}
