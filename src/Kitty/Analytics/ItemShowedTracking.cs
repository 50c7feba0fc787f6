namespace Kitty.Analytics
{
    /// <summary>An item (an ad offer) shown to the player (APP_ITEM_SHOWED).</summary>
    public class ItemShowedTracking : AnalyticsTracking
    {
        public ItemShowedTracking(string itemId)
            : base(AnalyticsConsts.Hooks.APP_ITEM_SHOWED)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
        }
    }
}
