/*
 * Tracks an achievement reward as a game bonus in the achievement category with the collect
 * action, keyed by achievement id.
 */
namespace Kitty.Analytics
{
    /// <summary>An achievement reward.</summary>
    public class AchievementItemAddTracking : GameBonusHook
    {
        public AchievementItemAddTracking(string itemId, int itemQuantity, string achievementId)
            : base(itemId, itemQuantity, AnalyticsConsts.Categories.ACHIEVEMENT, AnalyticsConsts.Actions.COLLECT, achievementId)
        {
        }
    }
}
