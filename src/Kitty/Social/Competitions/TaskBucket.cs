using System.Collections.Generic;
using Core.JSON;
using gs.data;

namespace Kitty.Social.Competitions
{
    /// <summary>
    /// One crate of a competition task: Size items of the task's item fill it; FilledBy is the player who filled it
    /// (the task's owner, or a clan mate who helped), null while it is empty. {"size", "filledby"}.
    /// </summary>
    public class TaskBucket : IMappable
    {
        private const string SIZE_PATH = "size";
        private const string FILLED_BY_PATH = "filledby";

        public TaskBucket(int size, string filledBy = null)
        {
            Size = size;
            FilledBy = filledBy;
        }

        public TaskBucket(object data)
        {
            Size = Data.Opt<int>(data, SIZE_PATH, -1);
            FilledBy = Data.Opt<string>(data, FILLED_BY_PATH, null);
        }

        /// <summary>The number of items the bucket takes; -1 for a bucket the task does not use.</summary>
        public int Size { get; private set; }

        public string FilledBy { get; private set; }

        public bool IsFilled
        {
            get { return !string.IsNullOrEmpty(FilledBy); }
        }

        public bool Dirty { get; set; }

        public IDictionary<string, object> ToMap()
        {
            Dictionary<string, object> map = Data.Obj(SIZE_PATH, Size);
            if (IsFilled)
            {
                map[FILLED_BY_PATH] = FilledBy;
            }
            return map;
        }
    }
}
