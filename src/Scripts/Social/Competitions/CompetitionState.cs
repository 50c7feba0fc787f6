/*
 * Holds the client's saved competition data as a backing map plus a typed field for each entry.
 * The constructor reads every entry once, with defaults. Each property setter updates its field
 * and also writes the new value into the same map under its path, so the map stays in step with
 * the fields. Sync clears the task choices when any choice has no definition. FinalizeCompetition
 * records the cached competition's id once and sets the finalized flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.JSON;
using Kitty.DataModel;
using Kitty.Managers;
using gs.data;

namespace Kitty.Social.Competitions {
    /// <summary>
    /// An wrapper object for all competition data stored on the client.
    /// Holds the cached competition, task choices and progress, and the league and checkpoint rewards.
    /// </summary>
    public class CompetitionState {
        public const string STATE_PATH = "CompetitionState";

        // cached fetch timestamp
        private const string FETCH_TS_PATH = "fetchts";
        /// <summary>
        /// The map is kept by reference, so every setter below writes straight into the object the
        /// caller passed in.
        /// </summary>
        private object data;
        private DateTime fetchTs;

        // cached leaderboard response
        private const string CACHED_DATA_PATH = "cacheddata";
        private CompetitionInstance cachedData;

        // tasks progress anchor
        private const string TASK_PROGRESS_ANCHOR_PATH = "taskprogressanchor";
        private long taskProgressAnchor;

        // task help acknowledged
        private const string TASK_HELP_ACKNOWLEDGED_PATH = "taskhelpacknowledged";
        private bool taskHelpAcknowledged;

        // task cooldown timestamp
        private const string TASK_COOLDOWN_PATH = "taskcooldown";
        private DateTime taskCooldown;

        // cached last viewed points
        private const string LAST_VIEWED_POINTS_PATH = "lastviewedpoints";
        private IDictionary<string, int> lastViewedPoints;

        // tasksChoices
        private const string TASKS_CHOICES_PATH = "taskchoices";
        private Task[] taskChoices;

        // trashedTasks
        private const string TRASHED_TASKS_PATH = "trashedtasks";
        private string[] trashedTasks;

        // finalized
        private const string FINALIZED_PATH = "finalized";
        private bool finalized;

        // collectedLeagueRewards
        private const string COLLECTED_LEAGUE_REWARDS_PATH = "collectedleaguerewards";
        private bool collectedLeagueRewards;

        // leagueRewards
        private const string LEAGUE_REWARDS_PATH = "leaguerewards";
        private LootEntry[] leagueRewards;

        // collectedCheckpointRewards
        private const string COLLECTED_CHECKPOINT_REWARDS_PATH = "collectedcheckpointrewards";
        private bool collectedCheckpointRewards;

        // checkpointRewards
        private const string CHECKPOINT_REWARDS_PATH = "checkpointrewards";
        /// <summary>
        /// A jagged array: each inner array is one separate list of loot entries.
        /// </summary>
        private LootEntry[][] checkpointRewards;

        // finalizedCompetitions
        private const string FINALIZED_COMP_PATH = "finalizedcompetitions";
        private string[] finalizedCompetitions;

        public CompetitionState(object data) {
            if (data == null)
                throw new ArgumentNullException("data");

            if ((IDictionary<string, object>)Data.As(data) == null)
                throw new ArgumentException("data is not a map", "data");

            this.data = data;
            // Dates are stored in the map as epoch milliseconds and converted to DateTime here;
            // the setters convert them back.
            this.fetchTs = GSUtils.Opt<long, DateTime>(data, FETCH_TS_PATH, Core.DateUtils.FromTimestampMS);

            this.taskProgressAnchor = Data.Opt<long>(data, TASK_PROGRESS_ANCHOR_PATH, 0L);
            this.taskHelpAcknowledged = Data.Opt<bool>(data, TASK_HELP_ACKNOWLEDGED_PATH, false);

            // No default is given here, unlike most fields, so CachedData depends on what Opt
            // returns for a missing key.
            this.cachedData = GSUtils.Opt(data, CACHED_DATA_PATH, (x) => new CompetitionInstance(x));
            this.taskCooldown = GSUtils.Opt<long, DateTime>(data, TASK_COOLDOWN_PATH, Core.DateUtils.FromTimestampMS);
            this.lastViewedPoints = GSUtils.OptDictionary(data, LAST_VIEWED_POINTS_PATH, Core.ObjectUtils.ChangeType<int>, new Dictionary<string, int>());

            // If any stored choice throws ArgumentException while parsing, all choices are
            // dropped. Assigning through the TaskChoices property also writes the empty array into
            // the map, which replaces the unreadable entry.
            try {
                this.taskChoices = GSUtils.OptArray(data, TASKS_CHOICES_PATH, (x) => new Task(x), new Task[0]);
            } catch (ArgumentException) {
                this.TaskChoices = new Task[0];
            }

            this.trashedTasks = GSUtils.OptArray(data, TRASHED_TASKS_PATH, (x) => (string)x, new string[0]);
            this.finalized = Data.Opt<bool>(data, FINALIZED_PATH, false);
            this.collectedLeagueRewards = Data.Opt<bool>(data, COLLECTED_LEAGUE_REWARDS_PATH, false);
            // League rewards default to null, not an empty array, so LeagueRewards can be null
            // when the key is missing.
            this.leagueRewards = GSUtils.OptArray(data, LEAGUE_REWARDS_PATH, (x) => new LootEntry(x), null);
            this.collectedCheckpointRewards = Data.Opt<bool>(data, COLLECTED_CHECKPOINT_REWARDS_PATH, false);
            // Each outer element is converted with GSUtils.ToArray, producing one LootEntry array
            // per element.
            this.checkpointRewards = GSUtils.OptArray(data, CHECKPOINT_REWARDS_PATH, x => GSUtils.ToArray(x, y => new LootEntry(y)), new LootEntry[0][]);
            this.finalizedCompetitions = GSUtils.OptArray(data, FINALIZED_COMP_PATH, (x) => (string)x, new string[0]);
        }

        /// <summary>
        /// Performs internal validation of state
        /// </summary>
        public void Sync() {
            // make sure we still have the definition for the task choices
            if (taskChoices != null) {
                // One null choice, or one choice whose DefId no longer has a definition, clears
                // every choice, not just the bad one. The loop then breaks because the array it
                // was scanning has been replaced.
                for (int i = 0; i < taskChoices.Length; i++) {
                    if (taskChoices[i] == null || ClanDataManager.GetTaskDef(taskChoices[i].DefId) == null) {
                        this.TaskChoices = new Task[0];
                        break;
                    }
                }
            }
        }

        public DateTime FetchTs {
            get { return fetchTs; }
            set {
                fetchTs = value;
                Data.Set(data, FETCH_TS_PATH, fetchTs.ToTimestampMS());
            }
        }

        public CompetitionInstance CachedData {
            get { return cachedData; }
            set {
                cachedData = value;
                // The instance is stored as a map produced by ToMapOrNull, with
                // DictionaryUtils.IsNullOrEmpty passed as the check.
                GSUtils.Set(data, CACHED_DATA_PATH, cachedData.ToMapOrNull(), Core.DictionaryUtils.IsNullOrEmpty);
            }
        }

        public long TaskProgressAnchor {
            get { return taskProgressAnchor; }
            set {
                taskProgressAnchor = value;
                Data.Set(data, TASK_PROGRESS_ANCHOR_PATH, taskProgressAnchor);
            }
        }

        public bool TaskHelpAcknowledged {
            get { return taskHelpAcknowledged; }
            set {
                taskHelpAcknowledged = value;
                Data.Set(data, TASK_HELP_ACKNOWLEDGED_PATH, taskHelpAcknowledged);
            }
        }

        public DateTime TaskCooldown {
            get { return taskCooldown; }
            set {
                taskCooldown = value;
                Data.Set(data, TASK_COOLDOWN_PATH, taskCooldown.ToTimestampMS());
            }
        }

        public Task[] TaskChoices {
            get { return taskChoices; }
            set {
                taskChoices = value;
                Data.Set(data, TASKS_CHOICES_PATH, taskChoices.ToMappedArray());
            }
        }

        public string[] TrashedTask {
            get { return trashedTasks; }
            set {
                trashedTasks = value;
                Data.Set(data, TRASHED_TASKS_PATH, trashedTasks);
            }
        }

        public IDictionary<string, int> LastViewedPoints {
            get { return lastViewedPoints; }
            set {
                lastViewedPoints = value;
                GSUtils.Set(data, LAST_VIEWED_POINTS_PATH, value.ToMapOrNull(), Core.DictionaryUtils.IsNullOrEmpty);
            }
        }

        public bool Finalized {
            get { return finalized; }
            set {
                this.finalized = value;
                // false.Equals is a bound predicate that is true only for a value of false. It is
                // passed to Set for each boolean flag.
                GSUtils.Set(data, FINALIZED_PATH, value, false.Equals);
            }
        }

        public bool CollectedLeagueRewards {
            get { return collectedLeagueRewards; }
            set {
                collectedLeagueRewards = value;
                GSUtils.Set(data, COLLECTED_LEAGUE_REWARDS_PATH, collectedLeagueRewards, false.Equals);
            }
        }

        public LootEntry[] LeagueRewards {
            get { return leagueRewards; }
            set {
                leagueRewards = value;
                Data.Set(data, LEAGUE_REWARDS_PATH, leagueRewards.ToMappedArray());
            }
        }

        public bool CollectedCheckpointRewards {
            get { return collectedCheckpointRewards; }
            set {
                collectedCheckpointRewards = value;
                GSUtils.Set(data, COLLECTED_CHECKPOINT_REWARDS_PATH, collectedCheckpointRewards, false.Equals);
            }
        }

        public LootEntry[][] CheckpointRewards {
            get { return checkpointRewards; }
            set {
                checkpointRewards = value;
                // Each inner loot array is mapped on its own before the outer array is stored.
                // Assigning null here throws ArgumentNullException from Select.
                GSUtils.Set(data, CHECKPOINT_REWARDS_PATH, checkpointRewards.Select(ArrayUtils.ToMappedArray).ToArray(), ArrayUtils.IsNullOrEmpty);
            }
        }

        public string[] FinalizedCompetitions {
            get { return finalizedCompetitions; }
            set {
                finalizedCompetitions = value;
                Data.Set(data, FINALIZED_COMP_PATH, finalizedCompetitions);
            }
        }

        /// <summary>
        /// Marks the current competition as finalized both for clan and
        /// any player.   
        /// </summary>
        public void FinalizeCompetition() {
            // cachedData must be set before this call, because its Id is read directly.
            var id = cachedData.Id;
            // The id is appended only when it is not already listed. For example, ["a"] with id
            // "b" is resized to length 2 and becomes ["a", "b"].
            if (ObjectUtils.IndexOf(finalizedCompetitions, id) == -1) {
                Array.Resize(ref finalizedCompetitions, finalizedCompetitions.Length + 1);
                finalizedCompetitions[finalizedCompetitions.Length - 1] = id;
                // Array.Resize allocates a new array, so the field no longer matches what the map
                // holds. Reassigning through the property writes the longer array back to the map.
                FinalizedCompetitions = finalizedCompetitions;
            }

            // The flag is set even when the id was already in the list.
            Finalized = true;
        }
    }

}
