/*
 * Tracks a club competition reward as a game bonus in the guild event category with the collect
 * action, keyed by collection tier.
 */
namespace Kitty.Analytics
{
    /// <summary>A club competition reward collected.</summary>
    public class ClubCompetitionItemAddTracking : GameBonusHook
    {
        public ClubCompetitionItemAddTracking(string itemId, int itemQuantity, string collectionTier)
            : base(itemId, itemQuantity, AnalyticsConsts.Categories.GUILD_EVENT, AnalyticsConsts.Actions.COLLECT, collectionTier)
        {
        }
    }
}
