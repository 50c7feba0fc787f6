/*
 * Simulates fitting timed production jobs into parallel lanes, where each lane chains up to
 * serialCount jobs before a pickup is needed. The public CreateAllocation finds a slot in every
 * lane and returns the one that starts earliest, without adding the allocation to any lane.
 * TotalTime, CollectionTime and Dump treat the last item of each lane as its latest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kitty.Orders.Prediction {
    public class ProductionQueue {
        private readonly List<ProductionAllocation>[] parallelQueues;
        private readonly int serialCount;
        private readonly bool goodsAvailableAtStart;

        public ProductionQueue(int parallelCount, int serialCount, bool goodsAvailableAtStart = false) {
            if (parallelCount < 1) {
                throw new ArgumentException("Parallel count must be greater than or equal to 1", "parallelCount");
            }
            if (serialCount < 1) {
                throw new ArgumentException("Serial count must be greater than or equal to 1", "serialCount");
            }

            this.parallelQueues = Enumerable.Range(0, parallelCount)
                .Select((_) => new List<ProductionAllocation>())
                .ToArray();
            this.serialCount = serialCount;
            this.goodsAvailableAtStart = goodsAvailableAtStart;
        }

        /// <summary>
        /// The latest EndTime over all lanes, taking each lane's last item as its latest and 0 for
        /// empty lanes.
        /// </summary>
        public long TotalTime {
            get {
                return this.parallelQueues.Max(
                    (List<ProductionAllocation> queue) => {
                        return queue.Any() ? queue[queue.Count - 1].EndTime : 0;
                    }
                );
            }
        }

        public long CollectionTime {
            get {
                return this.parallelQueues.Max(
                    (List<ProductionAllocation> queue) => {
                        return queue.Any() ? queue[queue.Count - 1].ActionTime : 0;
                    }
                );
            }
        }

        public void Clear() {
            foreach (var queue in this.parallelQueues) {
                queue.Clear();
            }
        }

        public InsertionResult CreateAllocation(string goodId, long goodTime, SessionInfo sessionInfo, long minTime) {
            // With goodsAvailableAtStart the search starts goodTime earlier so that the job ends
            // by the given minTime, e.g. minTime 100 and goodTime 30 give a start of 70 and an end
            // of 100.
            minTime = !this.goodsAvailableAtStart ? minTime : minTime - goodTime;

            return this.parallelQueues.Select(
                (List<ProductionAllocation> list) => this.CreateAllocation(list, goodId, goodTime, sessionInfo, minTime)
            ).OrderBy(
                (InsertionResult result) => result.Allocation.StartTime
            ).First();
        }

        /// <summary>
        /// Walks all lanes backwards from their last items and logs, at each step, the tail item
        /// with the latest ActionTime. The lines therefore run from the end of the schedule back to
        /// its start, and the latest item shows T+0.
        /// </summary>
        public string Dump() {
            var ret = new StringBuilder();

            long time = this.parallelQueues.Max(
                (List<ProductionAllocation> queue) => {
                    return queue.Any() ? queue[queue.Count - 1].ActionTime : 0;
                }
            );
            var indices = this.parallelQueues.Select((List<ProductionAllocation> queue) => queue.Count - 1).ToArray();
            var queueCounters = Enumerable.Repeat(0L, this.parallelQueues.Length).ToArray();

            while (true) {
                var indexRange = Enumerable.Range(0, indices.Length).Where((int i) => indices[i] >= 0).ToArray();
                if (!indexRange.Any()) {
                    break;
                }

                // Lockstep traverse all the parallel queues, finding the latest item in all of them at the same time
                var itemToLog = indexRange.Select((int i) => new KeyValuePair<int, ProductionAllocation>(i, this.parallelQueues[i][indices[i]])
                ).OrderByDescending(
                    (KeyValuePair<int, ProductionAllocation> kvp) => kvp.Value.ActionTime
                ).First();

                ret.Append("[T+");
                ret.Append(time - itemToLog.Value.ActionTime);
                ret.Append("] ");
                // queueCounters holds the QueueCount of the item last logged in each lane and
                // starts at 0, so a lane with counts 1 then 2 prints the 2 as start and the 1 as
                // enqueue.
                ret.Append(itemToLog.Value.QueueCount < queueCounters[itemToLog.Key] ? "enqueue " : "start ");
                ret.Append(itemToLog.Value.GoodId);
                ret.Append(" in queue ");
                ret.Append(itemToLog.Key);
                ret.Append("; available at T+");
                ret.Append(time - itemToLog.Value.AvailableTime);
                ret.AppendLine();

                // Pop the logged item from its queue and go to the next one
                indices[itemToLog.Key]--;
                queueCounters[itemToLog.Key] = itemToLog.Value.QueueCount;
            }

            return ret.ToString();
        }

        /// <summary>
        /// Walks the lane in order: items collected before the job starts are skipped, an item
        /// starting after the job's action time ends the walk, and an overlapping item pushes the
        /// job later. The returned i is the job's position in the lane.
        /// </summary>
        private InsertionResult CreateAllocation(IList<ProductionAllocation> queue, string goodId, long goodTime, SessionInfo sessionInfo, long minTime) {
            var alloc = new ProductionAllocation(goodId, this.goodsAvailableAtStart);
            this.UpdateAllocStartTime(alloc, minTime, sessionInfo, goodTime);

            int i = 0;
            for (; i < queue.Count; i++) {
                var currentItem = queue[i];
                if (alloc.StartTime >= currentItem.ActionTime) {
                    // Good is produced after current item collected
                    continue;
                }
                if (alloc.ActionTime <= currentItem.StartTime) {
                    // Good is produced before current item
                    break;
                }

                // Behind a chain shorter than serialCount the job starts when the item ends and
                // extends that chain; behind a full chain it waits for the item's ActionTime and
                // starts a new chain at 1.
                if (currentItem.QueueCount < this.serialCount) {
                    // Put in queue
                    this.UpdateAllocStartTime(alloc, Math.Max(alloc.StartTime, currentItem.EndTime), sessionInfo, goodTime);
                    alloc.QueueCount = currentItem.QueueCount + 1;
                } else {
                    // Put after current item / queue, start after pickup
                    this.UpdateAllocStartTime(alloc, currentItem.ActionTime, sessionInfo, goodTime);
                    alloc.QueueCount = 1;
                }
            }

            return new InsertionResult(alloc, queue, i);
        }

        /// <summary>
        /// Every start change goes through here so that EndTime and ActionTime stay derived from
        /// StartTime; ActionTime is whatever sessionInfo returns for EndTime.
        /// </summary>
        private void UpdateAllocStartTime(ProductionAllocation alloc, long startTime, SessionInfo sessionInfo, long goodTime) {
            alloc.StartTime = startTime;
            alloc.EndTime = startTime + goodTime;
            alloc.ActionTime = sessionInfo.GetNextSessionTime(alloc.EndTime);
        }
    }
}
