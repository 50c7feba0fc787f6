namespace Kitty.Analytics
{
    /// <summary>A popup shown to the player (APP_POPUP_SHOWED): which popup, and the network that provided it, if any.</summary>
    public class AppPopupShowedTracking : AnalyticsTracking
    {
        public AppPopupShowedTracking(string popupId, string networkId)
            : base(AnalyticsConsts.Hooks.APP_POPUP_SHOWED)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.POPUP_CD, popupId);
            SetData(AnalyticsConsts.DataTypes.NETWORK_ID, string.IsNullOrEmpty(networkId) ? null : networkId);
        }
    }
}
