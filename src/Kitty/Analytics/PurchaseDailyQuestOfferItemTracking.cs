namespace Kitty.Analytics
{
    /// <summary>The daily quest offer's item bought with a currency (GAME_ITEMBUY, category Daily quest).</summary>
    public class PurchaseDailyQuestOfferItemTracking : ItemBuyTracking
    {
        public PurchaseDailyQuestOfferItemTracking(string itemId, int itemQuantity, string currencyCode, int amount)
            : base(itemId, itemQuantity, currencyCode, amount, AnalyticsConsts.Categories.DAILY_QUEST, null)
        {
        }
    }
}
