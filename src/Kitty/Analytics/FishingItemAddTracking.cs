/*
 * Reports a caught fish as a GAME_BONUS event with the fishing category, the collect action and no
 * source.
 */
namespace Kitty.Analytics
{
    /// <summary>A fish caught.</summary>
    public class FishingItemAddTracking : InventoryItemAddTracking
    {
        public FishingItemAddTracking(string itemId, int itemQuantity)
            : base(itemId, itemQuantity, AnalyticsConsts.Categories.FISHING, AnalyticsConsts.Actions.COLLECT, null)
        {
        }
    }
}
