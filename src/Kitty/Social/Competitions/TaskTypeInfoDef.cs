using System;
using gs.data;

namespace Kitty.Social.Competitions
{
    /// <summary>
    /// What the game shows and counts for one task type (config "tasktypeinfo.&lt;type&gt;"): "nameid" and "descid"
    /// (localization keys; the description's {QUANTITY} and {ARG} are the task's size and item), "badgeid" (icon),
    /// "questunlockid" (the quest that must be completed before tasks of the type are offered), and "tracking": the
    /// ActionTracker path whose count is the task's progress ({ARG} stands for the task's item), for the types
    /// counted by actions (Harvest, Collect, Trains, MPS, Fishing).
    /// </summary>
    public class TaskTypeInfoDef
    {
        public const string ARG_TOKEN = "{ARG}";

        private const string NAME_ID_PATH = "nameid";
        private const string DESC_ID_PATH = "descid";
        private const string BADGE_ID_PATH = "badgeid";
        private const string QUEST_UNLOCK_ID_PATH = "questunlockid";
        private const string TRACKING_PATH = "tracking";

        public TaskTypeInfoDef(object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (Data.As(data) == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            TaskTypeNameId = Data.Opt<string>(data, NAME_ID_PATH, string.Empty);
            TaskTypeDescId = Data.Opt<string>(data, DESC_ID_PATH, string.Empty);
            BadgeId = Data.Opt<string>(data, BADGE_ID_PATH, null);
            QuestUnlockId = Data.Opt<string>(data, QUEST_UNLOCK_ID_PATH, null);
            Tracking = Data.Opt<string>(data, TRACKING_PATH, null);
        }

        public string TaskTypeNameId { get; private set; }

        public string TaskTypeDescId { get; private set; }

        public string BadgeId { get; private set; }

        public string QuestUnlockId { get; private set; }

        /// <summary>The ActionTracker path template, or null for a type not counted by actions.</summary>
        public string Tracking { get; private set; }

        /// <summary>The ActionTracker path for a task of this type on item argument, or null.</summary>
        public string GetTrackingPath(string argument)
        {
            return string.IsNullOrEmpty(Tracking) ? null : Tracking.Replace(ARG_TOKEN, argument ?? string.Empty);
        }
    }
}
