/*
 * Reports a received gift as a GAME_BONUS event; the sender's id goes in as the source (src).
 */
namespace Kitty.Analytics
{
    /// <summary>A gift received.</summary>
    public class GiftItemAddTracking : GameBonusHook
    {
        public GiftItemAddTracking(string itemId, int itemQuantity, string senderId)
            : base(itemId, itemQuantity, AnalyticsConsts.Categories.GIFT, AnalyticsConsts.Actions.RECEIVED_GIFT, senderId)
        {
        }
    }
}
