namespace Kitty.Analytics
{
    /// <summary>Currency earned (TRANSACTION).</summary>
    public class EarnCurrencyTracking : AnalyticsTracking
    {
        public EarnCurrencyTracking(string itemId, int itemQuantity, string currencyCode, int amount, string category, string action)
            : base(AnalyticsConsts.Hooks.TRANSACTION)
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
