using System.Collections.Generic;
using gs;
using gs.data;
using gs.log;
using Kitty.Analytics;

namespace Kitty.Managers
{
    /// <summary>
    /// Analytics: every tracked event is written to the log ("[analytics] HOOK {data}"). No analytics service
    /// is connected, so Flush has nothing to send. The command steps of quest command chains are tracked unless
    /// the global "analytics-track-quest-commands" is false.
    /// </summary>
    public static class AnalyticsManager
    {
        public const string TRACK_QUEST_COMMANDS_GLOBAL = "analytics-track-quest-commands";

        private static readonly Logger logger = LoggerFactory.GetLogger("Kitty.Managers.AnalyticsManager");

        private static int trackedSinceFlush;

        public static void TrackEvent(AnalyticsTracking tracking)
        {
            if (tracking == null)
            {
                return;
            }
            TrackEvent(tracking.Hook, tracking.HookData);
        }

        public static void TrackEvent(string hook, IDictionary<string, object> data)
        {
            trackedSinceFlush++;
            logger.Info("[analytics] {0} {1}", hook, JSON.Stringify(data ?? new Dictionary<string, object>()));
        }

        /// <summary>Ends a batch of events.</summary>
        public static void Flush()
        {
            if (trackedSinceFlush > 0)
            {
                logger.Debug("[analytics] flushed {0} events", trackedSinceFlush);
                trackedSinceFlush = 0;
            }
        }

        /// <summary>Whether the commands of the quest's command chain are tracked.</summary>
        public static bool ShouldTrackCommands(string questId)
        {
            return !string.IsNullOrEmpty(questId) && GlobalsManager.Opt<bool>(TRACK_QUEST_COMMANDS_GLOBAL, true);
        }
    }
}
