namespace Kitty.Analytics
{
    /// <summary>An item (an ad offer) the player clicked (APP_ITEM_CLICKED).</summary>
    public class ItemClickedTracking : AnalyticsTracking
    {
        public ItemClickedTracking(string itemId)
            : base(AnalyticsConsts.Hooks.APP_ITEM_CLICKED)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ITEM_ID, itemId);
        }
    }
}
