/*
 * Marks the end of a named load phase as an APP_ITEMLOAD_END event carrying the common data and
 * the phase's item id.
 */
namespace Kitty.Analytics
{
    /// <summary>A load phase ended (APP_ITEMLOAD_END).</summary>
    public class FlowItemLoadEndTracking : AnalyticsTracking
    {
        public FlowItemLoadEndTracking(string itemId)
            : base(AnalyticsConsts.Hooks.APP_ITEMLOAD_END)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
        }
    }
}
