using Kitty.Analytics;

namespace Kitty.CustomerCare
{
    /// <summary>An error the player ran into (APP_ERROR): its code and a description.</summary>
    public class AppErrorTracking : AnalyticsTracking
    {
        public AppErrorTracking(string description, ErrorCode errorCode)
            : base(AnalyticsConsts.Hooks.APP_ERROR)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.ERROR_CD, errorCode.ToString());
            SetData(AnalyticsConsts.DataTypes.ERROR_DESC, description);
        }
    }
}
