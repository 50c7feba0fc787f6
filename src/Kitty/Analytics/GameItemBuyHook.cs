namespace Kitty.Analytics
{
    /// <summary>An item bought in a game feature (GAME_ITEMBUY): item, quantity, the currency and amount paid, where (category, action) and from what (src).</summary>
    public class GameItemBuyHook : AnalyticsTracking
    {
        public GameItemBuyHook(string itemId, int itemQuantity, string currencyCode, int amount, string category, string action, string src = null)
            : base(AnalyticsConsts.Hooks.GAME_ITEMBUY)
        {
            AddTransactionData(itemId, itemQuantity, currencyCode, amount, category, action);
            SetData(AnalyticsConsts.DataTypes.SRC, src);
        }
    }
}
