using System;
using System.Collections.Generic;

using Core;

using gs;
using gs.data;

namespace Kitty.Social.Competitions
{
    /// <summary>
    /// League definition parsed from a data map.
    /// </summary>
    public class LeagueDef
    {
        public const string PATH = "leagues";
        public const string DEFAULT_LEAGUE = "league-1";

        private const string ID_PATH = "leagueid";
        private const string TIER_PATH = "tier";
        private const string NAME_PATH = "displaynameid";
        private const string ICON_PATH = "iconid";
        public const string PROMOTE_LOOT_PATH = "promoteloot";
        private const string TASK_COUNT_PATH = "taskcount";
        private const string CHECKPOINT_TO_ADVANCE_PATH = "checkpointtoadvance";
        public const string CHECKPOINT_THRESHOLDS_PATH = "checkpointthresholds";
        public const string CHECKPOINT_REWARDS_PATH = "checkpointrewards";

        /// <summary>
        /// Throws on null data or data that is not a map. Fields read with Get have no default.
        /// Fields read with Opt fall back to an empty string or an empty array.
        /// </summary>
        public LeagueDef(object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (Data.As(data) as IDictionary<string, object> == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            this.LeagueId = Data.Get<string>(data, ID_PATH);
            this.LeagueNameId = Data.Get<string>(data, NAME_PATH);

            this.Tier = Data.Get<int>(data, TIER_PATH);
            this.LeagueIconId = Data.Opt<string>(data, ICON_PATH, string.Empty);
            this.PromoteLoot = GSUtils.OptArray<string>(data, PROMOTE_LOOT_PATH, ObjectUtils.ChangeType<string>, new string[0]);

            this.TaskCount = Data.Get<int>(data, TASK_COUNT_PATH);
            this.CheckpointToAdvance = Data.Get<int>(data, CHECKPOINT_TO_ADVANCE_PATH);
            // Holds one row of thresholds per active member count. A row is chosen by the count
            // minus one, as in GetIndexFromActiveMemberCount.
            this.CheckpointThresholds = GSUtils.OptArray<int[]>(data, CHECKPOINT_THRESHOLDS_PATH, x => GSUtils.ToArray<int>(x, ObjectUtils.ChangeType<int>), new int[0][]);
            this.CheckpointRewards = GSUtils.OptArray<CheckpointRewardsDef[]>(data, CHECKPOINT_REWARDS_PATH, x => GSUtils.ToArray<CheckpointRewardsDef>(x, y => new CheckpointRewardsDef(y)), new CheckpointRewardsDef[0][]);
        }

        public string LeagueId { get; private set; }
        public int Tier { get; private set; }
        public string LeagueNameId { get; private set; }
        public string LeagueIconId { get; private set; }
        public string[] PromoteLoot { get; private set; }

        public int TaskCount { get; private set; }
        public int CheckpointToAdvance { get; private set; }
        public int[][] CheckpointThresholds { get; private set; }
        public CheckpointRewardsDef[][] CheckpointRewards { get; private set; }
        /// <summary>
        /// Uses the length of the first row, which assumes every row has the same length. Returns 0
        /// when there are no rows.
        /// </summary>
        public int CheckpointCount
        {
            get
            {
                if (this.CheckpointThresholds.Length == 0)
                {
                    return 0;
                }

                return this.CheckpointThresholds[0].Length;
            }
        }

        public int[] GetCheckpointThresholdsFromActiveMemberCount(int activeMemberCount)
        {
            return this.GetIndexFromActiveMemberCount<int>(this.CheckpointThresholds, activeMemberCount);
        }

        /// <summary>
        /// Returns the row at activeMemberCount - 1, clamped to the available rows. With 4 rows, a
        /// count of 2 gives row 1, a count of 10 gives row 3, and a count of 0 or less gives row 0.
        /// A null or empty array gives an empty result.
        /// </summary>
        private T[] GetIndexFromActiveMemberCount<T>(T[][] targetArray, int activeMemberCount)
        {
            if (targetArray == null || targetArray.Length == 0)
            {
                return new T[0];
            }

            //length is the count, active member count is the index so we want index+1
            //for the check 
            activeMemberCount -= 1;

            //find the index we want to use
            int resultIndex = 0;
            // If the loop ends without a break, the count exceeds the row count, and resultIndex
            // is left on the last row.
            for (int i = 0; i < targetArray.Length; ++i)
            {
                //set the index, this is the normal case and the function should end on this
                //typically
                resultIndex = i;

                //if the index matches use it
                if (i == activeMemberCount)
                {
                    break;
                }
                //if its greater than our active member count use the index before it
                else if (i > activeMemberCount)
                {
                    resultIndex = i > 0 ? i - 1 : 0;
                    break;
                }
                //anything else should mean our active member count is greater than i
                //and we are trying to find a newer index so we should wait to try the next
                //index to see if that matches.
                else
                {
                    continue;
                }
            }

            return targetArray[resultIndex];
        }
    }
}
