/*
 * Parses a task definition from a map and writes it back in the same shape. The id, difficulty,
 * duration, type and bucket are read with Get, while the level bounds are optional. The nested
 * bucket is parsed by TaskBucketDef. A turn-in task uses three buckets and every other type uses
 * one.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.JSON;
using JSON = gs.data.Data;

namespace Kitty.Social.Competitions
{
    public class TaskDef : IMappable
    {
        public const int TURN_IN_BUCKET_COUNT = 3;
        public const string NO_TIME_LIMIT_LOC = "GuildCompetitionComplete_No_Time_Limit";
        public const string PATH = "tasks";
        public const string TASK_ID_PATH = "taskid";
        public const string TASK_MIN_LEVEL_KEY = "minlevel";
        public const string TASK_MAX_LEVEL_KEY = "maxlevel";
        public const string DIFFICULTY_PATH = "difficulty";
        private const string DURATION_PATH = "duration";
        public const string TYPE_PATH = "type";
        public const string BUCKETS_PATH = "bucket";

        /// <summary>
        /// The missing-value defaults are 0 for the minimum level and Int32.MaxValue for the
        /// maximum level, so a task without bounds applies at every level.
        /// </summary>
        public TaskDef(object data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            var map = JSON.As(data);
            if (map == null)
                throw new ArgumentException("data is not a map", "data");

            Id = JSON.Get<string>(data, TASK_ID_PATH);
            MinLevel = JSON.Opt(data, TASK_MIN_LEVEL_KEY, 0);
            MaxLevel = JSON.Opt(data, TASK_MAX_LEVEL_KEY, Int32.MaxValue);
            Difficulty = EnumUtils.Parse<TaskDifficulty>(JSON.Get<string>(data, DIFFICULTY_PATH), true);
            // The duration is read as a formatted time string and converted to a TimeSpan. ToMap
            // converts it back with the matching TimeUtils call.
            Duration = TimeUtils.FormattedTimeToTimeSpan(JSON.Get<string>(data, DURATION_PATH), true);
            Type = EnumUtils.Parse<TaskType>(JSON.Get<string>(data, TYPE_PATH), true);
            // TaskBucketDef's constructor throws if the bucket value is null or not a map.
            Bucket = new TaskBucketDef(JSON.Get<object>(data, BUCKETS_PATH));
        }

        public string Id { get; private set; }
        public int MinLevel { get; private set; }
        public int MaxLevel { get; private set; }
        public TaskDifficulty Difficulty { get; private set; }
        public TimeSpan Duration { get; private set; }
        public Dictionary<string, int> HelpRewards { get; private set; }
        public TaskType Type { get; private set; }
        public TaskBucketDef Bucket { get; private set; }

        /// <summary>
        /// Example: a TurnIn task gives 3; a task of any other type gives 1.
        /// </summary>
        public int NumBuckets { get { return Type != TaskType.TurnIn ? 1 : TURN_IN_BUCKET_COUNT; } }

        public Boolean Dirty { get; set; }

        public IDictionary<string, object> ToMap()
        {
            var result = JSON.Obj();
            JSON.Set(result, TASK_ID_PATH, Id);
            JSON.Set(result, TASK_MIN_LEVEL_KEY, MinLevel);
            JSON.Set(result, TASK_MAX_LEVEL_KEY, MaxLevel);
            // Difficulty is written in lower case, while the type keeps its enum name as it is.
            JSON.Set(result, DIFFICULTY_PATH, Difficulty.ToString().ToLower());
            JSON.Set(result, DURATION_PATH, TimeUtils.TimeSpanToFormattedTime(Duration));
            JSON.Set(result, TYPE_PATH, Type.ToString());
            JSON.Set(result, BUCKETS_PATH, Bucket.ToMap());
            return result;
        }
    }
}
