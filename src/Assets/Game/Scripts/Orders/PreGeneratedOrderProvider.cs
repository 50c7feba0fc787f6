/*
 * Builds game orders from a table of task definitions read from config, so Initialize must run
 * before CreateOrder. CreateOrder draws a requested order system by weight and skips systems whose
 * building is missing or unavailable. It then picks a random task that matches the player's level,
 * the ideal duration and, for goods, producibility, and turns it into a goods, trains, MPS or
 * fishing order. TasksTransformer reshapes raw task data into the keys TaskDef reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Types;
using gs.data;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Orders.Types;

namespace Kitty.Orders {
    public class PreGeneratedOrderProvider : IOrderProvider {
        private const string TASKS_PATH = "tasks";

        /// <summary>
        /// One generator shared by every CreateOrder call, used for system choice, task shuffling
        /// and amount rolls.
        /// </summary>
        private readonly Random rng = new Random();
        /// <summary>
        /// Stays null until Initialize gets a non-null config, and CreateOrder throws while it is
        /// null.
        /// </summary>
        private IList<TaskDef> tasks;

        public PreGeneratedOrderProvider() {
        }

        /// <summary>
        /// A null config is ignored, so Initialize(null) leaves tasks null and CreateOrder will
        /// still throw.
        /// </summary>
        public void Initialize(object config) {
            if (config != null) {
                this.tasks = GSUtils.OptArray(
                    config,
                    TASKS_PATH,
                    (object x) => new TaskDef(x as IDictionary<string, object>)
                );
            }
        }

        public Order CreateOrder(OrderRequest request) {
            if (this.tasks == null) {
                throw new InvalidOperationException("Initialize() must be called before orders can be created");
            }

            // A copy of the weighted systems, so each system can be removed after one try; once
            // all are removed the method returns null.
            List<KeyValuePair<SystemRequest, float>> randomizedSystems = request.Systems.ToList();
            while (randomizedSystems.Any()) {
                var system = randomizedSystems.WeightedRandom((x) => (double)x.Value, this.rng);
                randomizedSystems.Remove(system);
                SystemRequest selectedSystem = system.Key;

                // A continue inside this switch moves the while loop on to the next system, while
                // break only leaves the switch; Goods has no building check.
                switch (selectedSystem.Type) {
                    case OrderType.Trains: {
                        if (BuildingManager.TrainStationBuilding == null || !BuildingManager.TrainStationBuilding.Available) {
                            continue;
                        }
                        break;
                    }

                    case OrderType.MPS: {
                        if (BuildingManager.TimedOrdersBuilding == null || !BuildingManager.TimedOrdersBuilding.Available) {
                            continue;
                        }
                        break;
                    }

                    case OrderType.Fishing: {
                        if (BuildingManager.FishingBuilding == null || !BuildingManager.FishingBuilding.Available) {
                            continue;
                        }
                        break;
                    }
                }

                int playerLevel = PlayerModel.Instance.Level;

                // A Goods task also needs GoodsManager to report that its Argument good can be
                // produced; other types only match on type, level and duration.
                IEnumerable<TaskDef> candidatesTasks = this.tasks.Where(
                    (TaskDef task) => {
                        return task.Type == selectedSystem.Type
                            && task.LevelRange.Contains(playerLevel)
                            && request.IdealTimeRange.Contains(task.Duration)
                            && (task.Type != OrderType.Goods || GoodsManager.CanGoodBeProduced(task.Argument));
                    }
                );

                // A shuffle followed by the first element picks one matching task; with no match,
                // this system is dropped and the next one is drawn.
                TaskDef chosenTask = candidatesTasks.Randomize(this.rng).FirstOrDefault();
                if (chosenTask == null) {
                    continue;
                }

                // Random.Next excludes its upper bound, hence Max + 1 so that ArgumentRange.Max
                // can be rolled, e.g. Min 2 and Max 5 roll 2 to 5.
                int count = this.rng.Next(chosenTask.ArgumentRange.Min, chosenTask.ArgumentRange.Max + 1);

                switch (selectedSystem.Type) {
                    case OrderType.Goods: {
                        GoodsRequest goodsRequest = (GoodsRequest)selectedSystem;
                        int itemCount = this.GetItemsCount(
                            count,
                            chosenTask.ArgumentRange,
                            goodsRequest.BucketCount
                        );
                        int itemsPerBucket = itemCount / goodsRequest.BucketCount;
                        // Any remainder goes to the first bucket, e.g. 10 items over 3 buckets
                        // gives 4, 3, 3.
                        int itemsInFirstBucket = itemsPerBucket + (itemCount % goodsRequest.BucketCount);
                        var buckets = Enumerable.Range(0, goodsRequest.BucketCount)
                            .Select(
                                i => new GoodsOrder.Bucket(
                                    chosenTask.Argument,
                                    i == 0 ? itemsInFirstBucket : itemsPerBucket
                                )
                            )
                            .ToList();
                        return new GoodsOrder(buckets);
                    }

                    case OrderType.Trains: {
                        return new TrainsOrder(count);
                    }

                    case OrderType.MPS: {
                        return new MPSOrder(count);
                    }

                    case OrderType.Fishing: {
                        return new FishingOrder(count);
                    }

                    default: {
                        throw new NotSupportedException();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rounds allowedRange.Min up and allowedRange.Max down to multiples of bucketCount, then
        /// moves chosenCount to the nearer multiple within those bounds, with ties going down. With
        /// range 5..17 and 4 buckets the bounds become 8 and 16, and a roll of 11 lies between 8
        /// and 12, so the nearer 12 is returned.
        /// </summary>
        private int GetItemsCount(int chosenCount, Range<int> allowedRange, int bucketCount) {
            int minItems = allowedRange.Min % bucketCount;
            minItems = minItems == 0 ? allowedRange.Min : allowedRange.Min + (bucketCount - minItems);
            int maxItems = allowedRange.Max % bucketCount;
            maxItems = maxItems == 0 ? allowedRange.Max : allowedRange.Max - maxItems;
            // No multiple fits between the bounds: the rounded-down Max is used unless it is zero,
            // else the rounded-up Min, e.g. range 5..7 with 4 buckets gives 4 and range 1..3 also
            // gives 4.
            if (minItems > maxItems) {
                return maxItems == 0 ? minItems : maxItems;
            } else if (minItems == maxItems) {
                return minItems;
            }
            var chosenBucketized = chosenCount - (chosenCount % bucketCount);
            var chosenBucketizedUp = Math.Min(chosenBucketized + bucketCount, maxItems);
            chosenBucketized = Math.Max(chosenBucketized, minItems);
            return Math.Abs(chosenBucketizedUp - chosenCount) < Math.Abs(chosenCount - chosenBucketized)
                ? chosenBucketizedUp
                : chosenBucketized;
        }

        /// <summary>
        /// Data that already holds a tasks list passes through unchanged. Otherwise the first value
        /// of the root dictionary is taken as the task list and each entry is renamed into
        /// TaskDef's keys, with an empty tasks array for empty or non-list input.
        /// </summary>
        public class TasksTransformer : DataModel.IJsonTransformer {
            public TasksTransformer() {
            }

            public object TransformJson(object source, object config = null) {
                if (Data.Has<IList<object>>(source, TASKS_PATH)) {
                    return source;
                }

                var ret = Data.Obj(
                    TASKS_PATH,
                    Data.Arr()
                );

                var root = source as IDictionary<string, object>;
                if (root == null || !root.Any()) {
                    return ret;
                }

                var tasks = root.Values.First() as IList<object>;
                if (tasks == null) {
                    return ret;
                }

                Data.Set(
                    ret,
                    TASKS_PATH,
                    tasks.Select(this.TransformTask).ToArray()
                );

                return ret;
            }

            /// <summary>
            /// Renames argument, min and max to arg, minarg and maxarg and adds an m suffix to
            /// duration, so a missing duration becomes 0m; a null entry becomes an empty object.
            /// </summary>
            private object TransformTask(object taskSource) {
                if (taskSource == null) {
                    return Data.Obj();
                }
                return Data.Obj(
                    "type", Data.Opt<string>(taskSource, "type"),
                    "minlevel", Data.Opt<int>(taskSource, "minlevel"),
                    "maxlevel", Data.Opt<int>(taskSource, "maxlevel"),
                    "duration", Data.Opt<string>(taskSource, "duration", "0") + "m",
                    "arg", Data.Opt<string>(taskSource, "argument"),
                    "minarg", Data.Opt<int>(taskSource, "min"),
                    "maxarg", Data.Opt<int>(taskSource, "max")
                );
            }
        }

        /// <summary>
        /// One task row parsed from config; these path constants must match the keys
        /// TasksTransformer writes.
        /// </summary>
        private class TaskDef {
            public const string TYPE_PATH = "type";
            public const string MIN_LEVEL_PATH = "minlevel";
            public const string MAX_LEVEL_PATH = "maxlevel";
            public const string DURATION_PATH = "duration";
            public const string ARGUMENT_PATH = "arg";
            public const string MIN_ARGUMENT_PATH = "minarg";
            public const string MAX_ARGUMENT_PATH = "maxarg";

            /// <summary>
            /// Maps config type names to order systems; TurnIn and Have both yield Goods.
            /// </summary>
            private static readonly IDictionary<string, OrderType> ORDER_TYPE_MAP
                = new Dictionary<string, OrderType>() {
                    { "TurnIn", OrderType.Goods },
                    { "Have", OrderType.Goods },
                    { "Trains", OrderType.Trains },
                    { "Mps", OrderType.MPS },
                    { "Fishing", OrderType.Fishing }
                };

            public TaskDef(IDictionary<string, object> config) {
                if (config != null) {
                    // A missing type defaults to Fishing; a type string absent from the map makes
                    // the Dictionary indexer throw KeyNotFoundException.
                    this.Type = ORDER_TYPE_MAP[Data.Opt<string>(config, TYPE_PATH, "Fishing")];
                    this.LevelRange = new Range<int>(
                        Data.Opt<int>(config, MIN_LEVEL_PATH),
                        Data.Opt<int>(config, MAX_LEVEL_PATH),
                        true,
                        true
                    );
                    this.Duration = TimeUtils.FormattedTimeToTimeSpan(
                        Data.Opt<string>(config, DURATION_PATH)
                    );
                    this.Argument = Data.Opt<string>(config, ARGUMENT_PATH);
                    this.ArgumentRange = new Range<int>(
                        Data.Opt<int>(config, MIN_ARGUMENT_PATH),
                        Data.Opt<int>(config, MAX_ARGUMENT_PATH),
                        true,
                        true
                    );
                }
            }

            public OrderType Type { get; private set; }

            public Range<int> LevelRange { get; private set; }

            public TimeSpan Duration { get; private set; }

            public string Argument { get; private set; }

            public Range<int> ArgumentRange { get; private set; }
        }
    }
}
