using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.JSON;
using gs.data;
using Kitty.Managers;

namespace Kitty.Social.Competitions
{
    /// <summary>
    /// A competition task: an instance of a task definition (TaskDef, config "tasks") with the points it gives and
    /// its buckets. A TurnIn task has TaskDef.TURN_IN_BUCKET_COUNT buckets the player fills with the task's item
    /// (one of them may be left to a clan mate: HelpBucket); the other types have one bucket whose size is the
    /// number to reach. The tasks offered are made on the client (Create); the server gives a task its Id when the
    /// player starts it (StartTaskOp) and keeps the started task with the player's competition data.
    /// {"id", "defid", "points", "startedts" (ms), "buckets": [TaskBucket], "helpbucket"}.
    /// </summary>
    public class Task : IMappable
    {
        public const int NO_HELP_BUCKET = -1;

        private const string ID_PATH = "id";
        private const string DEF_ID_PATH = "defid";
        private const string POINTS_PATH = "points";
        private const string STARTED_TS_PATH = "startedts";
        private const string BUCKETS_PATH = "buckets";
        private const string HELP_BUCKET_PATH = "helpbucket";

        public Task(object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (Data.As(data) == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            Id = Data.Opt<string>(data, ID_PATH, null);
            DefId = Data.Get<string>(data, DEF_ID_PATH);
            Points = Data.Opt<int>(data, POINTS_PATH, 0);
            long startedTs = Data.Opt<long>(data, STARTED_TS_PATH, 0L);
            StartedTs = startedTs > 0 ? DateUtils.FromTimestampMS(startedTs) : DateTime.MinValue;
            BucketStates = GSUtils.OptArray(data, BUCKETS_PATH, x => new TaskBucket(x), new TaskBucket[0]);
            HelpBucket = Data.Opt<int>(data, HELP_BUCKET_PATH, NO_HELP_BUCKET);
        }

        private Task(string defId, int points, TaskBucket[] buckets)
        {
            DefId = defId;
            Points = points;
            StartedTs = DateTime.MinValue;
            BucketStates = buckets;
            HelpBucket = NO_HELP_BUCKET;
        }

        /// <summary>The id the server gave the started task; null for a task only offered.</summary>
        public string Id { get; private set; }

        public string DefId { get; private set; }

        public TaskDef Def
        {
            get { return ClanDataManager.GetTaskDef(DefId); }
        }

        public int Points { get; private set; }

        /// <summary>When the player started it (DateTime.MinValue before).</summary>
        public DateTime StartedTs { get; private set; }

        public TaskBucket[] BucketStates { get; private set; }

        /// <summary>The bucket the player asked a clan mate to fill, or NO_HELP_BUCKET.</summary>
        public int HelpBucket { get; private set; }

        /// <summary>The number of items (or actions) the whole task takes.</summary>
        public int TotalSize
        {
            get { return BucketStates.Where(bucket => bucket.Size > 0).Sum(bucket => bucket.Size); }
        }

        /// <summary>The number of items in the filled buckets.</summary>
        public int FilledSize
        {
            get { return BucketStates.Where(bucket => bucket.Size > 0 && bucket.IsFilled).Sum(bucket => bucket.Size); }
        }

        /// <summary>True when every bucket the task uses is filled.</summary>
        public bool AllBucketsFilled
        {
            get { return BucketStates.Where(bucket => bucket.Size > 0).All(bucket => bucket.IsFilled); }
        }

        /// <summary>A TurnIn task may ask for help with one bucket, once, while a bucket is still empty.</summary>
        public bool CanRequestHelp
        {
            get
            {
                TaskDef def = Def;
                return def != null && def.Type == TaskType.TurnIn && HelpBucket == NO_HELP_BUCKET
                    && BucketStates.Any(bucket => bucket.Size > 0 && !bucket.IsFilled);
            }
        }

        public bool Dirty { get; set; }

        /// <summary>
        /// Whether the player can fill the bucket now: it is one the task uses, it is still empty, and the player has
        /// enough of the task's item.
        /// </summary>
        public bool CanBucketBeFilled(int index)
        {
            if (index < 0 || index >= BucketStates.Length)
            {
                return false;
            }
            TaskBucket bucket = BucketStates[index];
            TaskDef def = Def;
            return bucket.Size > 0 && !bucket.IsFilled && def != null
                && InventoryManager.HasAtleast(def.Bucket.Argument, bucket.Size);
        }

        /// <summary>
        /// A new task of def worth points: def.NumBuckets buckets, each of a size rolled between the bucket
        /// definition's min and max amounts.
        /// </summary>
        public static Task Create(TaskDef def, int points)
        {
            TaskBucket[] buckets = new TaskBucket[def.NumBuckets];
            for (int i = 0; i < buckets.Length; i++)
            {
                int min = Math.Min(def.Bucket.MinAmount, def.Bucket.MaxAmount);
                int max = Math.Max(def.Bucket.MinAmount, def.Bucket.MaxAmount);
                buckets[i] = new TaskBucket(UnityEngine.Random.Range(min, max + 1));
            }
            return new Task(def.Id, points, buckets);
        }

        public IDictionary<string, object> ToMap()
        {
            Dictionary<string, object> map = Data.Obj(
                DEF_ID_PATH, DefId,
                POINTS_PATH, Points,
                BUCKETS_PATH, BucketStates.Select(bucket => (object)bucket.ToMap()).ToList(),
                HELP_BUCKET_PATH, HelpBucket);
            if (Id != null)
            {
                map[ID_PATH] = Id;
            }
            if (StartedTs != DateTime.MinValue)
            {
                map[STARTED_TS_PATH] = StartedTs.ToTimestampMS();
            }
            return map;
        }
    }
}
