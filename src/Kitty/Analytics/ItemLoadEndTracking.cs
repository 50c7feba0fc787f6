namespace Kitty.Analytics
{
    /// <summary>The load of an item (an SDK request, ...) ended (APP_ITEMLOAD_END).</summary>
    public class ItemLoadEndTracking : AnalyticsTracking
    {
        public ItemLoadEndTracking(string itemId, string itemType)
            : base(AnalyticsConsts.Hooks.APP_ITEMLOAD_END)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
            SetData(AnalyticsConsts.DataTypes.ITEM_TYPE, itemType);
        }
    }
}
