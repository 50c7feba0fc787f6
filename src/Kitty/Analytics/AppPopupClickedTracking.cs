namespace Kitty.Analytics
{
    /// <summary>A choice the player made in a popup (APP_POPUP_CLICKED): which popup, and which button or option.</summary>
    public class AppPopupClickedTracking : AnalyticsTracking
    {
        public AppPopupClickedTracking(string popupId, string clickId)
            : base(AnalyticsConsts.Hooks.APP_POPUP_CLICKED)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.POPUP_CD, popupId);
            SetData(AnalyticsConsts.DataTypes.CLICK_CD, clickId);
        }
    }
}
