using System.Collections.Generic;
using gs.data;

namespace Kitty.Social.Competitions
{
    /// <summary>
    /// A clan member's part in one competition, as the server keeps it in the clan's data
    /// (ClanCompetitionsData): {"points": points earned, "tasks": tasks completed (the bonus task not counted),
    /// "task": the started task, if any, "bonus": the bonus task is completed}.
    /// </summary>
    public class CompetitionPlayerData
    {
        private const string POINTS_PATH = "points";
        private const string TASKS_PATH = "tasks";
        private const string TASK_PATH = "task";
        private const string BONUS_PATH = "bonus";

        public CompetitionPlayerData(object data)
        {
            Points = Data.Opt<int>(data, POINTS_PATH, 0);
            TasksCompleted = Data.Opt<int>(data, TASKS_PATH, 0);
            object task = Data.Opt(data, TASK_PATH);
            Task = task != null ? new Task(task) : null;
            BonusComplete = Data.Opt<bool>(data, BONUS_PATH, false);
        }

        public int Points { get; private set; }

        public int TasksCompleted { get; private set; }

        /// <summary>The player's started task, or null.</summary>
        public Task Task { get; private set; }

        public bool BonusComplete { get; private set; }

        /// <summary>True when the started task asks for help and its help bucket is still empty.</summary>
        public bool HelpRequested
        {
            get
            {
                return Task != null && Task.HelpBucket >= 0 && Task.HelpBucket < Task.BucketStates.Length
                    && !Task.BucketStates[Task.HelpBucket].IsFilled;
            }
        }
    }
}
