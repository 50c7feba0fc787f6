namespace Kitty.Analytics
{
    /// <summary>A daily quest reward collected or an offer bought.</summary>
    public class DailyQuestItemAddTracking : GameBonusHook
    {
        public DailyQuestItemAddTracking(string itemId, int itemQuantity, string action, string questIdentifier)
            : base(itemId, itemQuantity, AnalyticsConsts.Categories.DAILY_QUEST, action, questIdentifier)
        {
        }
    }
}
