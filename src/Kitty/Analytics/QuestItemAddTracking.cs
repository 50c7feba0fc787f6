/*
 * Reports a quest reward as a GAME_BONUS event; the quest id travels as the source (src).
 */
namespace Kitty.Analytics
{
    /// <summary>A quest reward.</summary>
    public class QuestItemAddTracking : GameBonusHook
    {
        public QuestItemAddTracking(string itemId, int itemQuantity, string questId)
            : base(itemId, itemQuantity, AnalyticsConsts.Categories.QUEST, AnalyticsConsts.Actions.RECEIVED_FROM_QUEST, questId)
        {
        }
    }
}
