/*
 * Builds a "TASK_UPDATE" analytics event for one task. It adds the common data first, then records
 * the player's clan, the current competition and lobby, and the task's size, elapsed time, result
 * and progress. The clan, event and sub-event ids stay empty strings when the player has no clan
 * proxy or there is no cached competition or lobby.
 */
using System;
using Kitty.Analytics;
using Kitty.Managers;
using Kitty.Social.Clans;
using Kitty.Social.Competitions;

namespace Kitty.Analytics {
    public class TaskUpdateHook : AnalyticsTracking {
        /// <summary>
        /// task completed
        /// </summary>
        public const string COMPLETE_RESULT_TYPE = "Complete";
        /// <summary>
        /// when task aborted
        /// </summary>
        public const string ABORT_RESULT_TYPE = "Abort";
        
        public TaskUpdateHook(Task task, long taskProgress, string resultType, bool helpInd) :
            base("TASK_UPDATE") {
            AddCommonData();
            string teamId = string.Empty;
            string synTurmId = string.Empty;
            string subEventId = string.Empty;
            ClanProxy clanProxy = ClientClanManager.ClientClanProxy();
            if (clanProxy != null) {
                teamId = clanProxy.ClanId;
            }
            CompetitionDataManager cdm = CompetitionDataManager.Instance;
            if (cdm.State != null && cdm.State.CachedData != null && cdm.State.CachedData.Id != null) {
                synTurmId = cdm.State.CachedData.Id;
            }
            if (cdm.CurrentLobby != null) {
                subEventId = cdm.CurrentLobby.Id;
            }

            // The division is done in float, so progress 30 of TotalSize 120 gives 0.25 * 100 = 25
            // rather than truncating to 0 first. The int cast when adding comp_rate drops any
            // fraction, so 33.3 becomes 33.
            float completeRate = (float)taskProgress / (float)task.TotalSize*100;
            hookData.Add("team_id", teamId);
            hookData.Add("event_id", synTurmId);
            hookData.Add("sub_event_id", subEventId);
            hookData.Add("task_id", task.DefId);
            hookData.Add("task_assig_qty", task.Id);
            hookData.Add("task_req_qty", task.TotalSize);
            // Elapsed time since StartedTs is measured against DateTime.UtcNow and sent as raw
            // ticks, which are 100-nanosecond units, not seconds.
            hookData.Add("tot_time", (DateTime.UtcNow - task.StartedTs).Ticks);
            hookData.Add("result_type", resultType);
            hookData.Add("comp_rate", (int)completeRate);
            hookData.Add("help_ind", helpInd);
        }
    }
}
