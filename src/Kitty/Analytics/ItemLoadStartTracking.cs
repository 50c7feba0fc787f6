namespace Kitty.Analytics
{
    /// <summary>The load of an item (an SDK request, ...) started (APP_ITEMLOAD_START).</summary>
    public class ItemLoadStartTracking : AnalyticsTracking
    {
        public ItemLoadStartTracking(string itemId, string itemType)
            : base(AnalyticsConsts.Hooks.APP_ITEMLOAD_START)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
            SetData(AnalyticsConsts.DataTypes.ITEM_TYPE, itemType);
        }
    }
}
