using System.Collections.Generic;
using gs;
using gs.data;
using Kitty.Managers;

namespace Kitty.Analytics
{
    /// <summary>
    /// The A/B test group the player is in (ABTEST_GROUP), one event per test. The game server assigns the groups into
    /// the player's state at "abtests" (test id → group id); a player in no test tracks nothing.
    /// </summary>
    public class AbTestGroupHook : AnalyticsTracking
    {
        public const string STATE_PATH = "abtests";

        public AbTestGroupHook(string testId, string groupId)
            : base(AnalyticsConsts.Hooks.ABTEST_GROUP)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.TEST_ID, testId);
            SetData(AnalyticsConsts.DataTypes.GROUP_ID, groupId);
        }

        public static void TrackAbTestGroups()
        {
            Client api = GS.Api;
            IDictionary<string, object> tests = api == null || api.State == null
                ? null : Data.Opt<IDictionary<string, object>>(api.State, STATE_PATH, null);
            if (tests == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> test in tests)
            {
                AnalyticsManager.TrackEvent(new AbTestGroupHook(test.Key, test.Value == null ? null : test.Value.ToString()));
            }
        }
    }
}
