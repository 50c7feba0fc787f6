/*
 * Names the state ids used for the task content area, plus a check for which of them show an
 * in-progress task.
 */
namespace Kitty.Social {
    using Kitty.Social.Competitions;

    public class TaskContentStates {
        public const string SELECT_TASK = "SelectTask";
        public const string SELECT_TASK_FINAL = "SelectTaskFinal";
        public const string COOLDOWN = "Cooldown";
        public const string TASKS_COMPLETE = "TasksComplete";
        public const string TASKS_COMPLETE_UNLOCK_BONUS = "TasksCompleteUnlockBonus";
        public const string BONUS_NON_TURN_IN_TASK = "BonusNonTurnInTask";
        public const string BONUS_TURN_IN_TASK = "BonusTurnInTask";
        public const string NON_TURN_IN_TASK = "NonTurnInTask";
        public const string NON_TURN_IN_TASK_FINAL = "NonTurnInTaskFinal";
        public const string TURN_IN_TASK = "TurnInTask";
        public const string TURN_IN_TASK_FINAL = "TurnInTaskFinal";
        public const string COMPETITION_ENDED = "CompetitionEnded";
        public const string OPTED_OUT = "OptedOut";
        public const string MISSED_START = "MissedStart";
        public const string NONE = "None";

        /// <summary>
        /// True only for the six task states: BonusNonTurnInTask, BonusTurnInTask, NonTurnInTask,
        /// NonTurnInTaskFinal, TurnInTask and TurnInTaskFinal. Null, selection, cooldown,
        /// completion, ended, opted-out, missed-start and "None" all give false.
        /// </summary>
        public static bool IsTaskProgress(string state) {
            if (state != null) {
                if (!(state == "BonusNonTurnInTask") && !(state == "BonusTurnInTask") && !(state == "NonTurnInTask") && !(state == "NonTurnInTaskFinal") && !(state == "TurnInTask")) {
                    if (state != "TurnInTaskFinal") {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        }
}
