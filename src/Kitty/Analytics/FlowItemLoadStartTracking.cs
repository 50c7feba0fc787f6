/*
 * Marks the start of a named load phase as an APP_ITEMLOAD_START event with the common data and
 * the item id.
 */
namespace Kitty.Analytics
{
    /// <summary>A load phase started (APP_ITEMLOAD_START); a negative timestamp means now.</summary>
    public class FlowItemLoadStartTracking : AnalyticsTracking
    {
        public FlowItemLoadStartTracking(string itemId, double startTimestamp)
            : base(AnalyticsConsts.Hooks.APP_ITEMLOAD_START)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
            // A start time of zero or more is sent as the event's Unix timestamp; for example, -1
            // leaves that key unset.
            if (startTimestamp >= 0)
            {
                SetData(AnalyticsConsts.Others.EVENT_UNIX_TIMESTAMP, startTimestamp);
            }
        }
    }
}
