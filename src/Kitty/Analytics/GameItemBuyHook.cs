namespace Kitty.Analytics
{
    /// <summary>An item bought in a game feature (GAME_ITEMBUY): item, quantity, the currency and amount paid, where (category, action) and from what (src).</summary>
    public class GameItemBuyHook : AnalyticsTracking
    {
        public GameItemBuyHook(string itemId, int itemQuantity, string currencyCode, int amount, string category, string action, string src = null)
            : base(AnalyticsConsts.Hooks.GAME_ITEMBUY)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
            SetData(AnalyticsConsts.DataTypes.ITEM_QUANTITY, itemQuantity);
            SetData(AnalyticsConsts.DataTypes.CURRENCY_CD, currencyCode);
            SetData(AnalyticsConsts.DataTypes.CURRENCY_AMOUNT, amount);
            SetData(AnalyticsConsts.DataTypes.CATEGORY, category);
            SetData(AnalyticsConsts.DataTypes.ACTION, action);
            SetData(AnalyticsConsts.DataTypes.SRC, src);
        }
    }
}
