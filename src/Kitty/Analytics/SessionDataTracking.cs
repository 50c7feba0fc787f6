using Kitty.Managers;

namespace Kitty.Analytics
{
    /// <summary>
    /// A returning player's session (SESSION_DATA), tracked once the world is entered: the common data, the player's
    /// id on the game server (when signed in) and the game's language.
    /// </summary>
    public class SessionDataTracking : AnalyticsTracking
    {
        public SessionDataTracking()
            : base(AnalyticsConsts.Hooks.SESSION_DATA)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.BACKEND_ID, ServerIdentityManager.ClientIdentity);
            SetData(AnalyticsConsts.DataTypes.LANGUAGE, I2.Loc.LocalizationManager.CurrentLanguageCode);
        }

        public static void TrackSessionData()
        {
            AnalyticsManager.TrackEvent(new SessionDataTracking());
        }
    }
}
