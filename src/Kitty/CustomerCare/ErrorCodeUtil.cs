/*
 * Sends an APP_ERROR analytics event for an error code, using the code's name as the description
 * when none is given.
 */
using Kitty.Analytics;
using Kitty.Managers;

namespace Kitty.CustomerCare
{
    /// <summary>Tracks the errors the player runs into.</summary>
    public static class ErrorCodeUtil
    {
        public static void TrackAppError(ErrorCode errorCode, string description = null)
        {
            AnalyticsManager.TrackEvent(new AppErrorTracking(description ?? errorCode.ToString(), errorCode));
        }
    }
}
